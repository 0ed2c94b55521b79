#!/usr/bin/env bash
# Installs MariaDB when it is missing, starts it, creates the ccexchange database, its user and the
# job folder of appsettings.json, and loads the schema. Safe to run twice.
set -euo pipefail
cd "$(dirname "$0")"
if ! dpkg -s mariadb-server >/dev/null 2>&1; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start >/dev/null
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS ccexchange CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'pbxreporter'@'localhost' IDENTIFIED BY 'pbxreporter';
GRANT ALL PRIVILEGES ON ccexchange.* TO 'pbxreporter'@'localhost';
SQL
mariadb ccexchange < pbxReporter/Data/CcExchange/ccexchange.sql
mkdir -p /var/tmp/pbxReporter/xlsx # XlsxDirecotry of appsettings.json
