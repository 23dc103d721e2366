using System;
using System.Collections.Generic;
using System.Linq;
using Ixrelio.Common.Enums;

/// <summary>
/// The action wiki of the command editor: the help entries of each action type. Every type has one
/// entry whose text is the resource "_AW" + the type's name; the editor shows a type's help only
/// when all its entries have a text resource.
/// </summary>
static class CommandCatalog
{
    private static readonly Dictionary<ActionType, ActionItem[]> commandsByType = Enum.GetValues(typeof(ActionType))
        .Cast<ActionType>()
        .Distinct()
        .ToDictionary(type => type, type => new[] { new ActionItem(type.TypeName()) });

    public static Dictionary<ActionType, ActionItem[]> CommandsByType => commandsByType;
}
