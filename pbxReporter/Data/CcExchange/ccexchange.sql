-- Schema of the ccexchange database as ccexchangeContext maps it; safe to load twice.
CREATE TABLE IF NOT EXISTS `parametri` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `naziv` varchar(45) NOT NULL,
  `ts` datetime NOT NULL,
  `userId` varchar(100) NOT NULL,
  `comandTip` varchar(45) NOT NULL,
  `active` bit(1) NOT NULL DEFAULT b'0',
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `parametriTip` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `codeName` varchar(45) NOT NULL,
  `storeType` varchar(45) NOT NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `parametriStavke` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `parametarId` int(11) NOT NULL,
  `tip` int(11) NOT NULL,
  `vrijednost` varchar(450) DEFAULT NULL,
  `rbr` int(11) NOT NULL DEFAULT '0',
  PRIMARY KEY (`id`),
  KEY `FkParamDocs_idx` (`parametarId`),
  KEY `FkParamTip_idx` (`tip`),
  CONSTRAINT `FkParamDocs` FOREIGN KEY (`parametarId`) REFERENCES `parametri` (`id`),
  CONSTRAINT `FkParamTip` FOREIGN KEY (`tip`) REFERENCES `parametriTip` (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `nalozi` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `fajala` varchar(500) DEFAULT NULL,
  `parametriId` int(11) DEFAULT NULL,
  `naziv` varchar(45) NOT NULL,
  `stauts` varchar(45) DEFAULT NULL,
  `ts` datetime DEFAULT NULL,
  `user` varchar(200) DEFAULT NULL,
  `fileName` varchar(1000) DEFAULT NULL,
  PRIMARY KEY (`id`),
  KEY `FKParamNaloga_idx` (`parametriId`),
  CONSTRAINT `FKParamNaloga` FOREIGN KEY (`parametriId`) REFERENCES `parametri` (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `naloziLog` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `ts` datetime DEFAULT NULL,
  `userId` varchar(100) DEFAULT NULL,
  `opis` varchar(500) DEFAULT NULL,
  `isError` bit(1) NOT NULL,
  `nalogId` int(11) DEFAULT NULL,
  PRIMARY KEY (`id`),
  KEY `fkNalogIf_idx` (`nalogId`),
  CONSTRAINT `fkNalogIf` FOREIGN KEY (`nalogId`) REFERENCES `nalozi` (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `redovi` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `nalogId` int(11) NOT NULL,
  `status` varchar(45) NOT NULL,
  `rbr` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FkNaloziRedovi_idx` (`nalogId`),
  CONSTRAINT `FkNaloziRedovi` FOREIGN KEY (`nalogId`) REFERENCES `nalozi` (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `celije` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `redId` int(11) NOT NULL,
  `colona` varchar(45) DEFAULT NULL,
  `vrijednost` varchar(500) DEFAULT NULL,
  `status` varchar(45) DEFAULT NULL,
  PRIMARY KEY (`id`),
  KEY `FKRedCelija_idx` (`redId`),
  CONSTRAINT `FKRedCelija` FOREIGN KEY (`redId`) REFERENCES `redovi` (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The item kinds whose codeName the engine reads.
INSERT IGNORE INTO `parametriTip` (`id`, `codeName`, `storeType`) VALUES
  (1, 'ColNumber', 'list'),
  (2, 'ColOther', 'list'),
  (3, 'ColIdPk', 'string'),
  (4, 'sheetName', 'string'),
  (5, 'RowsToScip', 'int'),
  (6, 'GroupByColumns', 'list'),
  (7, 'FillCsvHeader', 'bool');
