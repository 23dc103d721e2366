// The rest of UpdateMigrationVersion: older migrations that Migrate does not run, written against
// another version's file classes (ModelFile, DirectoryPath, Device.gN, oQ). Kept out of the build (README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cz.JZ;
using Jaldenex;
using Ixrelio.Common.Model;

public static partial class UpdateMigrationVersion
{
    [Obsolete("Will be obsolete until 2019.2, then remove")]
    public static void MigrateCredentials()
    {
        string FPCredentials = Path.Combine(DirectoryPath.IXRELIO_My, "Credentials.json");
        if (File.Exists(FPCredentials) == false) return;

        // Any load error is ignored so the old file is still deleted and migration is not retried
        // on every start.
        try 
        {
            ModelFile<lo> file = new ModelFile<lo>(Path.Combine(DirectoryPath.IXRELIO_My, "Credentials.json"), new lo());
            if (file.TryLoad())
            {
                Device.Main.LastProfileEmail = file.Model.LastProfileEmail;
                Device.Main.LastProfilePassword = file.Model.LastProfilePassword;
            }
        }
        catch {}
        
        Try.DeleteFile(FPCredentials); 
    }

    [Obsolete("Will be obsolete until 2019.2, then remove")]
    public static void MigrateVersion()
    {
        string FPVersion = Path.Combine(DirectoryPath.IXRELIO_My, "Version.json");
        if (File.Exists(FPVersion) == false) return;

        try 
        {
            ModelFile<string> file = new ModelFile<string>(FPVersion, null);
            if (file.TryLoad())
            {
                Device.Main.Version = file.Model;
            }
        }
        catch {}

        Try.DeleteFile(FPVersion); 
    }

    [Obsolete("Will be obsolete until 2019.2, then remove")]
    public static void MigrateFileVersions()
    {
        string FPVersions = Path.Combine(DirectoryPath.IXRELIO_My, "FileVersions.json");
        if (File.Exists(FPVersions) == false) return;

        try 
        {
            // A null result leaves gN untouched; a parse failure also skips straight to deleting
            // the file.
            List<FileVersionItem> obj = Newtonsoft.Json.JsonConvert.DeserializeObject<List<FileVersionItem>>(File.ReadAllText(FPVersions));
            if (obj != null)
            {
                // Cleared before filling so gN holds exactly the migrated list, without merging in
                // existing entries.
                Device.gN.Clear();
                foreach (var item in obj) 
                {
                    Device.gN.Add(item);
                }
            }
        }
        catch {}

        Try.DeleteFile(FPVersions); 
    }

     [Obsolete("Will be obsolete until 2019.2, then remove")]
     private static void OnlineFolderFileDelete()
     {
         //Migration to OS
         if (Cz.JZ.Data.MigrationVersion >= 15) return;
         Cz.JZ.Data.MigrationVersion = 15;
    
         oQ.uQ();
     }
    
}
