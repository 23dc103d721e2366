/*
 * Creates shortcut files through the WScript.Shell COM object. The ProgID type and one shared
 * instance are created in static fields the first time the class is used. Create calls
 * CreateShortcut on that instance by late binding and casts the result to the IWshShortcut
 * interface declared here. It then sets the description, target, working directory and icon, and
 * calls Save to write the file.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

public class WshShortcut {
    /// <summary>
    /// If WScript.Shell is not registered, GetTypeFromProgID returns null and CreateInstance
    /// throws. The caller then sees this as a TypeInitializationException on first use of the
    /// class.
    /// </summary>
    static readonly Type objType = Type.GetTypeFromProgID("WScript.Shell");
    static readonly object win = Activator.CreateInstance(objType);

    /// <summary>
    /// The GUID identifies the COM interface obtained by the cast. The members follow that
    /// interface's order and DispIds, so reordering or removing one can make calls reach the wrong
    /// COM member.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    private interface IWshShortcut {
        [DispId(0)]
        string FullName { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(1000)]
        string Arguments {
            [DispId(1000)] [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1000)] [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1001)]
        string Description {
            [DispId(1001)] [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1001)] [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1002)]
        string Hotkey {
            [DispId(1002)] [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1002)] [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1003)]
        string IconLocation {
            [DispId(1003)] [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1003)] [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1004)]
        string RelativePath { [DispId(1004)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1005)]
        string TargetPath {
            [DispId(1005)] [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1005)] [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1006)]
        int WindowStyle {
            [DispId(1006)]
            get;
            [DispId(1006)] [param: In]
            set;
        }

        [DispId(1007)]
        string WorkingDirectory {
            [DispId(1007)] [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1007)] [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [TypeLibFunc((short) 0x40), DispId(2000)]
        void Load([In, MarshalAs(UnmanagedType.BStr)] string PathLink);

        [DispId(2001)]
        void Save();
    }

    public static void Create(string path, string targetPath, string workingDirectory, string description, string iconLocation) {
        // InvokeMember calls CreateShortcut by name, with path as the shortcut file to create.
        // Nothing is written to disk until Save is called.
        IWshShortcut s = (IWshShortcut) objType.InvokeMember("CreateShortcut",
            BindingFlags.InvokeMethod, null, win, new object[] { path });

        s.Description = description;
        s.TargetPath = targetPath;
        s.WorkingDirectory = workingDirectory;
        s.IconLocation = iconLocation;
        // The properties set above only take effect in the file once Save is called. Properties
        // left unset, such as Arguments and Hotkey, keep whatever CreateShortcut gave them.
        s.Save();
    }
}
