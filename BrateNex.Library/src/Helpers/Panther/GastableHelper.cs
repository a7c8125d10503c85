/*
 * Seeds and reads the Panther gas table held in the database. When CheckDatabaseInit finds no
 * stored versions, it calls InitialiseGastableDatabase. That reads a semicolon-separated CSV
 * embedded in the assembly, converts it to a DataTable, serialises the table to indented JSON as
 * ASCII bytes and upserts it as version 1.0. LoadGastableFromDatabaseAsync reverses the byte step,
 * turning the stored JSON back into a DataTable for binding. The column count found during CSV
 * conversion lives in an instance field, so conversions on one instance share it.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Database;
using BrateNex.Database.Models.Panther;
using Newtonsoft.Json;
using System.Data;
using System.Reflection;
using System.Text;

namespace BrateNex.Library.Helpers.Panther
{
    public class GastableHelper
    {
        /// <summary>
        /// Header column count, set at the first line break ConvertCsvToDataTable meets. It is
        /// never reset, so text with no line break reuses the count from an earlier call. On a
        /// fresh instance the count is zero, and the row-count division then throws.
        /// </summary>
        private int _columnIndicater;
        private readonly ISQLCytaRenRepo _dbContext;
        
        public GastableHelper(ISQLCytaRenRepo dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<bool> InitialiseGastableDatabase()
        {
            try
            {
                // GetManifestResourceStream returns null when no resource has that name. CopyTo
                // then throws, and the catch turns this into false.
                var assembly = Assembly.GetExecutingAssembly();
                var resourceName = $"BrateNex.Library.Resources.Gastables.panther_gastable_1.0.csv";
                using (Stream resourceStream = assembly.GetManifestResourceStream(resourceName))
                {
                    using (var ms = new MemoryStream())
                    {
                        resourceStream.CopyTo(ms);
                        byte[] TestByteArr = ms.ToArray();
                        DataTable dataTablePosts = await ConvertCsvToDataTable(TestByteArr);
                        // The stored bytes cover the whole table, including the AddedToFavourites
                        // column added during conversion.
                        byte[] dayRecordsAsBytes = ConvertDataSetToByteArray(dataTablePosts);
                        var pantherGastableInfo = new PantherGastableModel
                        {
                            Version = 1.0,
                            GasTableFile = dayRecordsAsBytes,
                            InRelease = true,
                            InTest = true,
                            ReleaseDate = new DateTime(2023, 10, 12)
                        };
                        var dbEntry = BrateNex.Database.Utilities.PantherSQLConversionHelper.ConvertPantherGastableToDbFormat(pantherGastableInfo);
                        await _dbContext.PantherGastable.UpsertAsync(dbEntry);
                    }
                }

                    
                return true;
            }
            catch
            {
                // Every failure, whether a missing resource, a parse error or a database error,
                // comes back only as false.
                return false;
            }
        }


        /// <summary>
        /// Returns true if the database held no gastable and has been initialised, false otherwise
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckDatabaseInit()
        {
            // False also covers a seeding attempt that failed, so a false result does not tell
            // "already seeded" apart from "seed failed".
            if (!(await _dbContext.PantherGastable.GetAllVersionsAsync()).Any())
            {
                return await InitialiseGastableDatabase();               
            }
            return false;
        }

        public async Task<DataTable> ConvertCsvToDataTable(byte[] bytes)
        {
            using MemoryStream stream = new(bytes);
            using StreamReader reader = new(stream);
            string fileText = await reader.ReadToEndAsync();
            // Cells are split on ';' before lines are handled. As a result, the last cell of one
            // line and the first cell of the next stay joined by CRLF inside one piece.
            string[] splitStrings = fileText.Split(';');

            bool hasHitCarraigeReturn = false;
            int carraigeReturnIndex = 0;
            var tempStrings = new List<string>(splitStrings.ToList());
            // The loop walks a snapshot because it inserts into tempStrings. carraigeReturnIndex
            // tracks each piece's position in the growing list and takes an extra step after each
            // insert. Example: "a;b\r\nc;d" splits into [a, b\r\nc, d]. Piece 1 becomes b, c is
            // inserted at 2, the result is [a, b, c, d] and the column count is 2.
            foreach (var splitString in tempStrings.ToList())
            {
                if (splitString.Contains("\r\n"))
                {
                    var moreSplits = splitString.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    tempStrings[carraigeReturnIndex] = moreSplits[0];
                    carraigeReturnIndex++;
                    tempStrings.Insert(carraigeReturnIndex, moreSplits[1]);
                    if (!hasHitCarraigeReturn)
                    {
                        _columnIndicater = carraigeReturnIndex;
                        hasHitCarraigeReturn = true;
                    }
                }
                carraigeReturnIndex++;
            }

            // create a datatable with the number of columns found in the header line
            DataTable dataTablePosts = new DataTable();

            // loop through splitstrings and take the first n number of columns and add
            // them to the table
            for (int i = 0; i < _columnIndicater; i++)
            {
                // Header cells become column names, and a DataTable throws on a repeated column
                // name.
                dataTablePosts.Columns.Add(tempStrings[i], typeof(string));
            }

            // number of rows in the file, including the header
            var numberOfRows = tempStrings.Count / _columnIndicater;
            // Integer division drops an incomplete trailing row, such as the lone empty cell left
            // by a final line break. Row 0 is the header, so data starts at 1. Example: 4 cells
            // over 2 columns give 2 rows, of which only one becomes data.
            for (int row = 1; row < numberOfRows; row++)
            {
                var dataRow = dataTablePosts.NewRow();
                // add the columns
                for (int col = 0; col < _columnIndicater; col++)
                {
                    // The cell at row r, column c sits at index r × columns + c in the flat list.
                    // With 2 columns, row 1 column 0 is index 2.
                    dataRow[col] = tempStrings[(row * _columnIndicater + col)];
                }
                dataTablePosts.Rows.Add(dataRow);
            }
            var addedToFavourites = dataTablePosts.Columns.Add("AddedToFavourites", typeof(bool));
            // The favourites flag is moved to the first column, and every row starts at false.
            addedToFavourites.SetOrdinal(0);
            for (int row = 0; row < dataTablePosts.Rows.Count; row++)
            {
                dataTablePosts.Rows[row]["AddedToFavourites"] = false;
            }
            return dataTablePosts;
        }

        /// <summary>
        /// Loads the given gastable version from the database as a datatable that can be bound
        /// to gridcontrol
        /// </summary>
        /// <param name="version">The gastable version to load</param>
        /// <returns></returns>
        public async Task<DataTable> LoadGastableFromDatabaseAsync(double version)
        {
            var gasTableDb = await _dbContext.PantherGastable.GetAsync(version);
            // No stored entry for that version gives null rather than an empty table.
            if (gasTableDb == null)
                return null;
            var pantherGastable = BrateNex.Database.Utilities.PantherSQLConversionHelper.ConvertPantherGastableDbFormatToModel(gasTableDb);
            return ConvertBytesToDataTable(pantherGastable.GasTableFile);
        }

        public async Task<List<string>> GetAllGastableVersions() 
        {
            // Versions are strings, so the descending order is textual: "9.0" comes before "10.0"
            // because '9' sorts above '1'.
            return (await _dbContext.PantherGastable.GetAllVersionsAsync()).OrderByDescending(x => x).ToList();
        }

        private DataTable ConvertBytesToDataTable(byte[] bytes)
        {
            // Uses ASCII to match ConvertDataSetToByteArray. Any non-ASCII character was already
            // replaced by '?' when the bytes were written.
            string settingsString = Encoding.ASCII.GetString(bytes);
            var JSONObject = JsonConvert.DeserializeObject<DataTable>(settingsString);
            return JSONObject;
        }

        public byte[] ConvertDataSetToByteArray(DataTable dataTable)
        {
            string JSONString = JsonConvert.SerializeObject(dataTable, Formatting.Indented);
            return Encoding.ASCII.GetBytes(JSONString);
        }
    }
}
