using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BrateNex.Database.src.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // On SQLite, EF stores DateTime and Guid as TEXT, bool as INTEGER 0 or 1, and double
            // and float as REAL.
            migrationBuilder.CreateTable(
                name: "BenzeneCycleHeaders",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    StartTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    EndTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    SerialNo = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BenzeneCycleHeaders", x => x.Id);
                });

            // The Guid key has no database default, so EF or the caller supplies it. Nothing makes
            // SerialNumber unique.
            migrationBuilder.CreateTable(
                name: "Instruments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CustomName = table.Column<string>(type: "TEXT", nullable: true),
                    SerialNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Model = table.Column<string>(type: "TEXT", nullable: true),
                    InstrumentType = table.Column<string>(type: "TEXT", nullable: true),
                    FirmwareVersion = table.Column<double>(type: "REAL", nullable: false),
                    GastableVersion = table.Column<double>(type: "REAL", nullable: false),
                    ActiveCalibration = table.Column<string>(type: "TEXT", nullable: true),
                    ActiveConfig = table.Column<string>(type: "TEXT", nullable: true),
                    ActiveGastable = table.Column<string>(type: "TEXT", nullable: true),
                    IsLocked = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsArchived = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsRegistered = table.Column<bool>(type: "INTEGER", nullable: false),
                    TargetGas = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Instruments", x => x.Id);
                });

            // The key column here is named ID rather than Id as in the other tables.
            migrationBuilder.CreateTable(
                name: "IONConnectTelemetry",
                columns: table => new
                {
                    ID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SerialNo = table.Column<string>(type: "TEXT", nullable: true),
                    Response = table.Column<float>(type: "REAL", nullable: false),
                    TimeStamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    PPB = table.Column<float>(type: "REAL", nullable: false),
                    RH = table.Column<float>(type: "REAL", nullable: false),
                    Temperature = table.Column<float>(type: "REAL", nullable: false),
                    Pressure = table.Column<float>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IONConnectTelemetry", x => x.ID);
                });

            // Linked to an instrument only by the InstrumentSerialNumber text. There is no foreign
            // key.
            migrationBuilder.CreateTable(
                name: "PantherCalibrations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CalibrationName = table.Column<string>(type: "TEXT", nullable: true),
                    CalibrationDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CalibrationRemindDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    InstrumentSerialNumber = table.Column<string>(type: "TEXT", nullable: true),
                    CalGas = table.Column<string>(type: "TEXT", nullable: true),
                    CalRF = table.Column<double>(type: "REAL", nullable: false),
                    CalMW = table.Column<double>(type: "REAL", nullable: false),
                    Operator = table.Column<string>(type: "TEXT", nullable: true),
                    Span1 = table.Column<double>(type: "REAL", nullable: false),
                    Span1Val = table.Column<double>(type: "REAL", nullable: false),
                    Span1Resp = table.Column<double>(type: "REAL", nullable: false),
                    LeakRate = table.Column<double>(type: "REAL", nullable: false),
                    CalType = table.Column<string>(type: "TEXT", nullable: true),
                    IsPending = table.Column<bool>(type: "INTEGER", nullable: false),
                    Temperature = table.Column<double>(type: "REAL", nullable: false),
                    Pressure = table.Column<double>(type: "REAL", nullable: false),
                    SavedOnInstrument = table.Column<bool>(type: "INTEGER", nullable: false),
                    ZeroPressure = table.Column<double>(type: "REAL", nullable: false),
                    ZeroTemperature = table.Column<double>(type: "REAL", nullable: false),
                    ZeroReading = table.Column<double>(type: "REAL", nullable: false),
                    Units = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PantherCalibrations", x => x.Id);
                });

            // GasTableFile holds the file bytes in a nullable BLOB.
            migrationBuilder.CreateTable(
                name: "PantherGastable",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    FileName = table.Column<string>(type: "TEXT", nullable: true),
                    Version = table.Column<double>(type: "REAL", nullable: false),
                    ReleaseNotes = table.Column<string>(type: "TEXT", nullable: true),
                    ReleasedBy = table.Column<string>(type: "TEXT", nullable: true),
                    ReleaseDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    GasTableFile = table.Column<byte[]>(type: "BLOB", nullable: true),
                    InTest = table.Column<bool>(type: "INTEGER", nullable: false),
                    InRelease = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsCustomised = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PantherGastable", x => x.Id);
                });

            // Parent of PantherDatalogDbModel. TotalReadings, Average and PeakReading are stored
            // columns, not derived from the child rows by the database.
            migrationBuilder.CreateTable(
                name: "PantherMasterDatalogs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    SerialNumber = table.Column<string>(type: "TEXT", nullable: true),
                    StartTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    EndTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    TotalReadings = table.Column<int>(type: "INTEGER", nullable: false),
                    HighAlarmSetting = table.Column<double>(type: "REAL", nullable: false),
                    LowAlarmSetting = table.Column<double>(type: "REAL", nullable: false),
                    DetectionGas = table.Column<string>(type: "TEXT", nullable: true),
                    CalibrationFile = table.Column<string>(type: "TEXT", nullable: true),
                    Zone = table.Column<string>(type: "TEXT", nullable: true),
                    Assignee = table.Column<string>(type: "TEXT", nullable: true),
                    Average = table.Column<double>(type: "REAL", nullable: false),
                    PeakReading = table.Column<double>(type: "REAL", nullable: false),
                    Units = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PantherMasterDatalogs", x => x.Id);
                });

            // Keyed by Guid like Instruments. SerialNumber is plain text with no foreign key or
            // unique index.
            migrationBuilder.CreateTable(
                name: "PantherSettings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SerialNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Units = table.Column<string>(type: "TEXT", nullable: true),
                    DisplayBrightness = table.Column<int>(type: "INTEGER", nullable: false),
                    Sensitivity = table.Column<int>(type: "INTEGER", nullable: false),
                    DetectionGas = table.Column<string>(type: "TEXT", nullable: true),
                    DetectionRF = table.Column<double>(type: "REAL", nullable: false),
                    DetectionMW = table.Column<double>(type: "REAL", nullable: false),
                    PeakHold = table.Column<bool>(type: "INTEGER", nullable: false),
                    VibrationActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    AlarmSounder = table.Column<int>(type: "INTEGER", nullable: false),
                    ConfigName = table.Column<string>(type: "TEXT", nullable: true),
                    SavedOnDevice = table.Column<bool>(type: "INTEGER", nullable: false),
                    DoubleFormat = table.Column<bool>(type: "INTEGER", nullable: false),
                    BLEActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    DisplayTimeout = table.Column<int>(type: "INTEGER", nullable: false),
                    ReadingDisplay = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PantherSettings", x => x.Id);
                });

            // Created after BenzeneCycleHeaders because its foreign key refers to that table.
            migrationBuilder.CreateTable(
                name: "BenzeneCycleDatalog",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TimeStamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    PID1_mV = table.Column<float>(type: "REAL", nullable: false),
                    PID2_mV = table.Column<float>(type: "REAL", nullable: false),
                    BenzeneCycleHeaderId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BenzeneCycleDatalog", x => x.Id);
                    // Cascade means deleting a header deletes its datalog rows. The column is not
                    // nullable, so every row needs a header.
                    table.ForeignKey(
                        name: "FK_BenzeneCycleDatalog_BenzeneCycleHeaders_BenzeneCycleHeaderId",
                        column: x => x.BenzeneCycleHeaderId,
                        principalTable: "BenzeneCycleHeaders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Named after the model class. TimeStamp is stored as nullable text here, not as a
            // DateTime column as in the other tables.
            migrationBuilder.CreateTable(
                name: "PantherDatalogDbModel",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TimeStamp = table.Column<string>(type: "TEXT", nullable: true),
                    Reading = table.Column<double>(type: "REAL", nullable: false),
                    PantherMasterDatalogDbModelId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PantherDatalogDbModel", x => x.Id);
                    // Cascade means deleting a master datalog deletes its readings.
                    table.ForeignKey(
                        name: "FK_PantherDatalogDbModel_PantherMasterDatalogs_PantherMasterDatalogDbModelId",
                        column: x => x.PantherMasterDatalogDbModelId,
                        principalTable: "PantherMasterDatalogs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes the foreign key column, so rows for one header are found without a full
            // scan.
            migrationBuilder.CreateIndex(
                name: "IX_BenzeneCycleDatalog_BenzeneCycleHeaderId",
                table: "BenzeneCycleDatalog",
                column: "BenzeneCycleHeaderId");

            // Indexes the foreign key column, so readings for one master datalog are found without
            // a full scan.
            migrationBuilder.CreateIndex(
                name: "IX_PantherDatalogDbModel_PantherMasterDatalogDbModelId",
                table: "PantherDatalogDbModel",
                column: "PantherMasterDatalogDbModelId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Child tables are dropped before the parents they reference.
            migrationBuilder.DropTable(
                name: "BenzeneCycleDatalog");

            migrationBuilder.DropTable(
                name: "Instruments");

            migrationBuilder.DropTable(
                name: "IONConnectTelemetry");

            migrationBuilder.DropTable(
                name: "PantherCalibrations");

            migrationBuilder.DropTable(
                name: "PantherDatalogDbModel");

            migrationBuilder.DropTable(
                name: "PantherGastable");

            migrationBuilder.DropTable(
                name: "PantherSettings");

            // Dropped only after BenzeneCycleDatalog, which references it.
            migrationBuilder.DropTable(
                name: "BenzeneCycleHeaders");

            // Dropped only after PantherDatalogDbModel, which references it.
            migrationBuilder.DropTable(
                name: "PantherMasterDatalogs");
        }
    }
}
