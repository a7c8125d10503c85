/*
 * Builds the EF Core context over an encrypted SQLite file. Before each context is created, it
 * tries to copy the plain database into the encrypted file with sqlcipher_export, and it ignores
 * any failure in that step. It then opens the encrypted file with a key from
 * SqlCipherKey.BuildKey(). The export and the connection both call BuildKey() and both use the
 * same encrypted path, so the two have to agree for the context to read the exported data.
 */
using BrateNex.Database.Encryption;
using BrateNex.Database.Utilities;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using System;

namespace BrateNex.Database.Contexts;

public class IonDatabaseContextFactory : IDesignTimeDbContextFactory<IonDatabaseContext>
{
    public IonDatabaseContext CreateDbContext()
    {
        // Passes null for args, which the other overload never reads.
        return this.CreateDbContext(args: null);
    }

    public IonDatabaseContext CreateDbContext(string[] args)
    {
        // Runs before the connection is built, so each new context first attempts the
        // plain-to-encrypted copy.
        CheckExistingDbExists();

        string key = SqlCipherKey.BuildKey();

        string pathToDb = PathDB.GetPath("IonDatabaseEn.db");

        // Microsoft.Data.Sqlite sends the Password value as the SQLCipher key when the connection
        // opens.
        string connString = $"Data Source={pathToDb};Password={key}";

        DbContextOptionsBuilder<IonDatabaseContext> optionsBuilder = new DbContextOptionsBuilder<IonDatabaseContext>();

        optionsBuilder.UseSqlite(connString);

        return new IonDatabaseContext(optionsBuilder.Options);
    }

    /// <summary>
    /// This is really only a crutch while I'm on Windows to prevent use of UnEncrypted DB for context Queries.
    /// </summary>
    private void CheckExistingDbExists()
    {
        try
        {
            string key = SqlCipherKey.BuildKey();
            string plainPath = PathDB.GetPath("IonDatabase.db");
            string encryptedPath = PathDB.GetPath("IonDatabaseEn.db");
            using var connection = new SqliteConnection($"Data Source={plainPath}");

            connection.Open();
            using var command = connection.CreateCommand();
            // Single quotes in the path and key are doubled so that they cannot end the SQL string
            // literals early.
            command.CommandText = $@"
        ATTACH DATABASE '{encryptedPath.Replace("'", "''")}' AS encrypted KEY '{key.Replace("'", "''")}';
        SELECT sqlcipher_export('encrypted');
        DETACH DATABASE encrypted;";
            command.ExecuteNonQuery();
            connection.Close();

        }
        catch
        {

        }

    }
}
