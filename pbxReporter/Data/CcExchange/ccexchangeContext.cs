/*
 * Entity Framework Core context for the MySQL ccExchange database: it exposes a set per entity,
 * and OnModelCreating maps each class to its lowercase table, camelCase columns, MySQL column
 * types, index names and foreign key constraint names. When no provider was supplied from outside,
 * OnConfiguring connects using the ccExchange connection string from the injected configuration.
 * Relationships chain Parametri to Nalozi to Redovi to Celije, with NaloziLog hanging under Nalozi
 * and ParametriStavke joining Parametri with ParametriTip.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using pbxReporter.Models;

namespace pbxReporter.Data.CcExchange
{
    public class ccexchangeContext : DbContext
    {
        /// <summary>
        /// With this constructor the base options are empty, so OnConfiguring always builds the
        /// connection itself and Configuration must not be null.
        /// </summary>
        public ccexchangeContext(IConfiguration _Configuration)
        {
            Configuration = _Configuration;
        }
        /// <summary>
        /// Configuration is assigned after base(options) returns, which is early enough because EF
        /// calls OnConfiguring lazily on first use, not during construction.
        /// </summary>
        public ccexchangeContext(DbContextOptions<ccexchangeContext> options, IConfiguration _Configuration)
            : base(options)
        {
            Configuration = _Configuration;
        }

        public virtual DbSet<Celije> Celije { get; set; }
        public virtual DbSet<Nalozi> Nalozi { get; set; }
        public virtual DbSet<NaloziLog> NaloziLog { get; set; }
        public virtual DbSet<Parametri> Parametri { get; set; }
        public virtual DbSet<ParametriStavke> ParametriStavke { get; set; }
        public virtual DbSet<ParametriTip> ParametriTip { get; set; }
        /// <summary>
        /// NeispravniBrojevi comes from pbxReporter.Models and gets no block in OnModelCreating, so
        /// EF maps it by convention and by whatever attributes its class carries.
        /// </summary>
        public virtual DbSet<NeispravniBrojevi> NeispravniBrojevi { get; set; }

        public IConfiguration Configuration { get; }

        public virtual DbSet<Redovi> Redovi { get; set; }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Options passed in at registration already name a provider and take precedence; only
            // an unconfigured builder falls back to the ccExchange connection string.
            if (!optionsBuilder.IsConfigured)
            {
                // AutoDetect opens a connection to read the server version, so this line needs a
                // reachable server; CommandTimeout is in seconds, so 1000 allows about 16.7
                // minutes per command.
                optionsBuilder.UseMySql(Configuration.GetConnectionString("ccExchange"), ServerVersion.AutoDetect(Configuration.GetConnectionString("ccExchange")), mySqlOptions => mySqlOptions.CommandTimeout(1000));
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Celije>(entity =>
            {
                entity.ToTable("celije");

                // HasName fixes the index name in the model instead of the IX_ name EF would
                // generate.
                entity.HasIndex(e => e.RedId)
                    .HasName("FKRedCelija_idx");

                // int(11) is a MySQL display width and does not narrow the range of stored values.
                entity.Property(e => e.Id)
                    .HasColumnName("id")
                    .HasColumnType("int(11)");

                entity.Property(e => e.Colona)
                    .HasColumnName("colona")
                    .HasColumnType("varchar(45)");

                entity.Property(e => e.RedId)
                    .HasColumnName("redId")
                    .HasColumnType("int(11)");

                entity.Property(e => e.Status)
                    .HasColumnName("status")
                    .HasColumnType("varchar(45)");

                entity.Property(e => e.Vrijednost)
                    .HasColumnName("vrijednost")
                    .HasColumnType("varchar(500)");

                // RedId is a non-nullable int, so EF would cascade by default; ClientSetNull
                // replaces that with a constraint without cascade, so deleting a Redovi that still
                // has Celije rows fails in the database.
                entity.HasOne(d => d.Red)
                    .WithMany(p => p.Celije)
                    .HasForeignKey(d => d.RedId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FKRedCelija");
            });

            modelBuilder.Entity<Nalozi>(entity =>
            {
                entity.ToTable("nalozi");

                entity.HasIndex(e => e.ParametriId)
                    .HasName("FKParamNaloga_idx");

                entity.Property(e => e.Id)
                    .HasColumnName("id")
                    .HasColumnType("int(11)");

                entity.Property(e => e.Fajala)
                    .HasColumnName("fajala")
                    .HasColumnType("varchar(500)");

                entity.Property(e => e.FileName)
                    .HasColumnName("fileName")
                    .HasColumnType("varchar(1000)");

                // IsRequired makes naziv NOT NULL; EF does not check this itself, so a null Naziv
                // is rejected by the database at SaveChanges.
                entity.Property(e => e.Naziv)
                    .IsRequired()
                    .HasColumnName("naziv")
                    .HasColumnType("varchar(45)");

                entity.Property(e => e.ParametriId)
                    .HasColumnName("parametriId")
                    .HasColumnType("int(11)");

                entity.Property(e => e.Stauts)
                    .HasColumnName("stauts")
                    .HasColumnType("varchar(45)");

                entity.Property(e => e.Ts)
                    .HasColumnName("ts")
                    .HasColumnType("datetime");

                entity.Property(e => e.User)
                    .HasColumnName("user")
                    .HasColumnType("varchar(200)");

                // ParametriId is nullable, so the relationship is optional and EF's default
                // ClientSetNull applies: deleting a Parametri sets ParametriId to null on tracked
                // Nalozi instead of deleting them.
                entity.HasOne(d => d.Parametri)
                    .WithMany(p => p.Nalozi)
                    .HasForeignKey(d => d.ParametriId)
                    .HasConstraintName("FKParamNaloga");
            });

            modelBuilder.Entity<NaloziLog>(entity =>
            {
                entity.ToTable("naloziLog");

                entity.HasIndex(e => e.NalogId)
                    .HasName("fkNalogIf_idx");

                entity.Property(e => e.Id)
                    .HasColumnName("id")
                    .HasColumnType("int(11)");

                // The provider converts between the bool IsError and the one-bit column value.
                entity.Property(e => e.IsError)
                    .HasColumnName("isError")
                    .HasColumnType("bit(1)");

                entity.Property(e => e.NalogId)
                    .HasColumnName("nalogId")
                    .HasColumnType("int(11)");

                entity.Property(e => e.Opis)
                    .HasColumnName("opis")
                    .HasColumnType("varchar(500)");

                entity.Property(e => e.Ts)
                    .HasColumnName("ts")
                    .HasColumnType("datetime");

                entity.Property(e => e.UserId)
                    .HasColumnName("userId")
                    .HasColumnType("varchar(100)");

                // NalogId is nullable, so deleting a tracked Nalozi nulls NalogId on its tracked
                // log entries rather than removing them.
                entity.HasOne(d => d.Nalog)
                    .WithMany(p => p.NaloziLog)
                    .HasForeignKey(d => d.NalogId)
                    .HasConstraintName("fkNalogIf");
            });

            modelBuilder.Entity<Parametri>(entity =>
            {
                entity.ToTable("parametri");

                entity.Property(e => e.Id)
                    .HasColumnName("id")
                    .HasColumnType("int(11)");

                // While Active is null, EF leaves active out of the INSERT and the SQL default
                // expression supplies the stored value; IsRequired makes the column NOT NULL.
                entity.Property(e => e.Active)
                    .IsRequired()
                    .HasColumnName("active")
                    .HasColumnType("bit(1)")
                    .HasDefaultValueSql("'b\\'0\\''");

                entity.Property(e => e.ComandTip)
                    .IsRequired()
                    .HasColumnName("comandTip")
                    .HasColumnType("varchar(45)");

                entity.Property(e => e.Naziv)
                    .IsRequired()
                    .HasColumnName("naziv")
                    .HasColumnType("varchar(45)");

                // Ts is a non-nullable DateTime, so the column is NOT NULL and an unset Ts is
                // written as DateTime.MinValue.
                entity.Property(e => e.Ts)
                    .HasColumnName("ts")
                    .HasColumnType("datetime");

                entity.Property(e => e.UserId)
                    .IsRequired()
                    .HasColumnName("userId")
                    .HasColumnType("varchar(100)");
            });

            modelBuilder.Entity<ParametriStavke>(entity =>
            {
                entity.ToTable("parametriStavke");

                // Each of the two indexes backs one foreign key: parametarId to parametri and tip
                // to parametriTip.
                entity.HasIndex(e => e.ParametarId)
                    .HasName("FkParamDocs_idx");

                entity.HasIndex(e => e.Tip)
                    .HasName("FkParamTip_idx");

                entity.Property(e => e.Id)
                    .HasColumnName("id")
                    .HasColumnType("int(11)");

                entity.Property(e => e.ParametarId)
                    .HasColumnName("parametarId")
                    .HasColumnType("int(11)");

                // Because Rbr has a SQL default, EF omits rbr from the INSERT when Rbr is 0 and
                // the database default fills it; any other value is written as given.
                entity.Property(e => e.Rbr)
                    .HasColumnName("rbr")
                    .HasColumnType("int(11)")
                    .HasDefaultValueSql("'0'");

                entity.Property(e => e.Tip)
                    .HasColumnName("tip")
                    .HasColumnType("int(11)");

                entity.Property(e => e.Vrijednost)
                    .HasColumnName("vrijednost")
                    .HasColumnType("varchar(450)");

                // Both relationships of an item are required, and ClientSetNull replaces the
                // cascade EF would otherwise use, so deleting a Parametri or ParametriTip fails
                // while items still reference it.
                entity.HasOne(d => d.Parametar)
                    .WithMany(p => p.ParametriStavke)
                    .HasForeignKey(d => d.ParametarId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FkParamDocs");

                // The plain Tip property serves as the foreign key here, which is why the
                // navigation needs the separate name TipNavigation.
                entity.HasOne(d => d.TipNavigation)
                    .WithMany(p => p.ParametriStavke)
                    .HasForeignKey(d => d.Tip)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FkParamTip");
            });

            // ParametriTip has no relationship of its own to configure; its link is set up from
            // the ParametriStavke side above.
            modelBuilder.Entity<ParametriTip>(entity =>
            {
                entity.ToTable("parametriTip");

                entity.Property(e => e.Id)
                    .HasColumnName("id")
                    .HasColumnType("int(11)");

                entity.Property(e => e.CodeName)
                    .IsRequired()
                    .HasColumnName("codeName")
                    .HasColumnType("varchar(45)");

                entity.Property(e => e.StoreType)
                    .IsRequired()
                    .HasColumnName("storeType")
                    .HasColumnType("varchar(45)");
            });

            modelBuilder.Entity<Redovi>(entity =>
            {
                entity.ToTable("redovi");

                entity.HasIndex(e => e.NalogId)
                    .HasName("FkNaloziRedovi_idx");

                entity.Property(e => e.Id)
                    .HasColumnName("id")
                    .HasColumnType("int(11)");

                entity.Property(e => e.NalogId)
                    .HasColumnName("nalogId")
                    .HasColumnType("int(11)");

                entity.Property(e => e.Rbr)
                    .HasColumnName("rbr")
                    .HasColumnType("int(11)");

                // Status is required on Redovi but optional on Celije, so a Redovi with a null
                // Status is rejected at insert.
                entity.Property(e => e.Status)
                    .IsRequired()
                    .HasColumnName("status")
                    .HasColumnType("varchar(45)");

                // NalogId is a non-nullable int, so every Redovi belongs to a Nalozi; with
                // ClientSetNull the database blocks deleting a Nalozi that still has Redovi.
                entity.HasOne(d => d.Nalog)
                    .WithMany(p => p.Redovi)
                    .HasForeignKey(d => d.NalogId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FkNaloziRedovi");
            });
        }
    }
}
