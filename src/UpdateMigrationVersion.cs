/*
 * Migrate applies two one-time steps to a ScriptDocument. Each step returns at once when
 * MigrationVersion already reaches its number, so running it again changes nothing. The first step
 * only raises the version to 14. The second raises it to 16 and removes packs that repeat an ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jaldenex;
using Ixrelio.Common.Model;

/// <summary>
/// The numbered one-time migrations of the loaded data (ScriptDocument.MigrationVersion);
/// SettingsManager.LoadGlobalSettings runs them.
/// </summary>
public static partial class UpdateMigrationVersion
{
    internal static void Migrate(ScriptDocument data)
    {
        MigrateProfileLocationToNewVersion(data);
        UnduplicateLocalPacks(data);
    }

     [Obsolete("Will be obsolete until 2019.2, then remove")]
     private static void UnduplicateLocalPacks(ScriptDocument data)
    {
        #region Unduplicate Local Packs
        
        // A document at version 15 skips the step above but still runs this one.
        if (data.MigrationVersion >= 16) return;
        data.MigrationVersion = 16;
        
        // The distinct IDs are used as keys. For example, packs with IDs A, B, A give keys [A, B].
        Guid[] dups = data.Packs.Select(b => b.ID).Distinct().ToArray();

        for (int j = 0; j < dups.Length; j++)
        {
            Guid tmpGuid = dups[j];
            Pack[] packs = data.Packs.Where(b => b.ID == tmpGuid).ToArray();
            if (packs.Length > 1)
            {
                // Starting at 1 keeps the first pack found for each ID. In the example, only the
                // second A pack is removed.
                for (int i = 1; i < packs.Length; i++)
                {
                    data.Packs.Remove(packs[i]);
                }
            }
        }
        
        #endregion Unduplicate Local Packs
    }
     
     [Obsolete("Will be obsolete until 2019.2, then remove")]
     private static void MigrateProfileLocationToNewVersion(ScriptDocument data)
     {
         if (data.MigrationVersion >= 14) return;
         data.MigrationVersion = 14;
    
         // The profile (SettingsManager.Main) lives in DeviceSettings.json alone in this version: Save.json
         // holds none to move there.
     }


}
