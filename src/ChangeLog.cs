using System;
using System.Collections.Generic;

/// <summary>
/// One release of the change log the server's getchangelog returns: its version, release date and
/// the list of changes, shown by the help page.
/// </summary>
public class ChangeLog
{
    public string Version { get; set; }

    public DateTime Date { get; set; }

    public List<string> ChangeLogItems { get; set; } = new List<string>();
}
