/*
 * Acts as an in-app clipboard for the command tree under Settings.Data.Packs, where packs hold
 * categories and categories hold commands. Copy methods store detached clones, cut methods store
 * the live object, and paste methods insert the stored object next to an anchor or at the top of a
 * target. When the object was cut, pasting also moves it out of its old parent. Export and import
 * move single commands through the system clipboard as JSON. The three Copied properties share one
 * slot because each setter clears the other two, and _IsCut records whether that slot holds a live
 * object; Initialize must run before any method that notifies, logs or reads Settings.
 */
using System;
using System.Linq;
using System.Text;

using Jaldenex.WPF.Controls;
using Jaldenex;

using Ixrelio.Common;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;
using Ixrelio.Common.Enums;

using Newtonsoft.Json;

/// <summary>
/// Parents are never stored: when a method needs the category or pack that holds an object, it
/// searches all packs and takes the first match.
/// </summary>
internal class ClipboardViewModel : ViewModelBase
{
    #region Properties

    private SettingsManager _Settings;
    public SettingsManager Settings
    {
        get => this._Settings;
        private set => this._Settings = value;
    }
    private INotifier _Notifier;
    private Logger _Logger;
    /// <summary>
    /// Stores the three collaborators without null checks; until this runs, _ShowNotification and
    /// every Settings lookup throw NullReferenceException.
    /// </summary>
    public void Initialize(SettingsManager settings, INotifier notifier, Logger logger)
    {
        Settings = settings;
        this._Notifier = notifier;
        this._Logger = logger;
    }

    /// <summary>
    /// True only while the slot holds an object taken by a Cut method, which is still in the tree.
    /// Each Copy method sets it false, and a successful cut-mode paste clears the slot and resets
    /// it. Because the flag is shared by all kinds, a Copy of another kind after a cut ends cut
    /// mode.
    /// </summary>
    private bool _IsCut = false;

    /// <summary>
    /// Shows the translated resource text as a normal notification and logs the same text at
    /// Information level; the import failure paths build the same pair by hand but log at Error
    /// level.
    /// </summary>
    private void _ShowNotification(string strResource)
    {
        var strTranslation = ResourceExtensions.GetResource(strResource);

        _Notifier.Notify(strTranslation, NotificationType.Normal, 3, null, false);
        _Logger.Log(strTranslation, NotificationType.Information, LogLevel.Normal);
    }


    private IxrelioCommand _CopiedCommand;
    public IxrelioCommand CopiedCommand
    {
        get => this._CopiedCommand;
        // Setting any of the three Copied properties, even to null, clears the other two, so at
        // most one kind is held at a time; the paste methods check the matching Is...Copied flag
        // to know which kind that is.
        set
        {
            this._CopiedCommand = value;
            this._CopiedCategory = null;
            this._CopiedPack = null;

            RaiseClipboardPropertiesChanged();
        }
    }
    private PackCategory _CopiedCategory;
    public PackCategory CopiedCategory
    {
        get => this._CopiedCategory;
        set
        {
            this._CopiedCommand = null;
            this._CopiedCategory = value;
            this._CopiedPack = null;

            RaiseClipboardPropertiesChanged();
        }
    }
    private Pack _CopiedPack;
    public Pack CopiedPack
    {
        get => this._CopiedPack;
        set
        {
            this._CopiedCommand = null;
            this._CopiedCategory = null;
            this._CopiedPack = value;

            RaiseClipboardPropertiesChanged();
        }
    }

    // Raise Events
    private void RaiseClipboardPropertiesChanged()
    {
        // All six names are raised together because one setter can change every Copied value and
        // every derived flag at once.
        RaisePropertyChanged(nameof(CopiedCommand), nameof(CopiedCategory), nameof(CopiedPack), nameof(IsCommandCopied), nameof(IsPackCategoryCopied), nameof(IsPackCopied));
    }

    /// <summary>
    /// These flags gate the paste methods; each is true only when its own kind is held.
    /// </summary>
    public bool IsCommandCopied => this.CopiedCommand != null;
    public bool IsPackCategoryCopied => this.CopiedCategory != null;
    public bool IsPackCopied => this.CopiedPack != null;
    #endregion

    #region Copy

    /// <summary>
    /// The clone gets fresh Actions from CloneAll while Phrases is assigned as is; Order is not
    /// set, unlike in CopyPack, and State marks it as a copy.
    /// </summary>
    public void CopyCommand(IxrelioCommand obj)
    {
        this.CopiedCommand = new IxrelioCommand
        {
            Actions = CommandActionExtensions.CloneAll(obj.Actions),
            Phrases = obj.Phrases,
            State = CommandState.Copy,
        };

        this._IsCut = false;
        this._ShowNotification("_CommandCopied");
    }
    public void CopyCategory(PackCategory obj)
    {
        this.CopiedCategory = new PackCategory
        {
            Name = obj.Name
        };
        // The category is assigned to CopiedCategory first and then filled through the getter, so
        // the change notifications fire before its commands are added.
        foreach (var ixrelioCommand in obj.Commands)
        {
            this.CopiedCategory.Commands.Add(new IxrelioCommand
            {
                Actions = CommandActionExtensions.CloneAll(ixrelioCommand.Actions),
                Phrases = ixrelioCommand.Phrases,
                State = CommandState.Copy,
            });
        }
        this.CopiedCategory.Commands.Order();

        this._IsCut = false;
        this._ShowNotification("_CategoryCopied");
    }
    public void CopyPack(Pack obj)
    {
        // Version restarts at 1, and each question and answer becomes a new object whose OldID
        // records the source ID so the links can be remapped below; their Connections start out
        // holding the source IDs.
        this.CopiedPack = new Pack
        {
            Name = obj.Name,
            Version = 1,
            Culture = obj.Culture,
            Categories = obj.Categories.Select(category => new PackCategory
            {
                Order = category.Order,
                Name = category.Name,
                Commands = category.Commands.Select(ixrelioCommand => new IxrelioCommand
                {
                    Order = ixrelioCommand.Order,
                    Actions = CommandActionExtensions.CloneAll(ixrelioCommand.Actions),
                    Phrases = ixrelioCommand.Phrases,
                    State = CommandState.Copy,
                }).ToObservableCollection(),
            }).ToObservableCollection(),

            Questions = obj.Questions.Select(question => new Question
            {
                OldID = question.ID,
                IsRoot = question.IsRoot,
                Value = question.Value,
                Connections = question.Connections,
            }).ToObservableCollection(),
            Answers = obj.Answers.Select(answer => new Answer
            {
                OldID = answer.ID,
                ActionsArray = answer.ActionsArray,
                Connections = answer.Connections,
            }).ToObservableCollection(),
            Rules = obj.Rules.Select(rule => new Rule
            {
                Word = rule.Word,
                Replacement = rule.Replacement,
            }).ToObservableCollection(),
            Variables= obj.Variables.Select(variable => new StaticVariable
            {
                Key = variable.Key,
                Value = variable.Value,
            }).ToObservableCollection(),
        };

        // Connections is decoded with GetGuids and re-encoded with GetString. Each question's
        // entries are replaced by the ID of the copied answer whose OldID matches, and each
        // answer's entries by the matching copied question's ID. Example: a question linked to
        // answer ID b, whose copy has OldID b and ID c, ends up linked to c. Any exception is
        // logged, and the copy still completes with the links remapped as far as they got.
        try
        {
            foreach (var question in this.CopiedPack.Questions.Where(question => question.Connections != null))
            {
                question.Connections = question.Connections
                    .GetGuids()
                    .Select(guid =>
                    {
                        // Replace guid
                        var newKey = this.CopiedPack.Answers.FirstOrDefault(answer => answer.OldID == guid)?.ID;
                        // A null here means no copied answer came from that GUID, and the Where
                        // below drops the entry.
                        return newKey == null ? default(Guid?) : newKey.Value;
                    })
                    .Where(newGuid => newGuid.HasValue).Select(newGuid => newGuid.Value)
                    .GetString();
            }
            foreach (var answer in this.CopiedPack.Answers.Where(answer => answer.Connections != null))
            {
                answer.Connections = answer.Connections
                    .GetGuids()
                    .Select(guid =>
                    {
                        // Replace guid
                        var newKey = this.CopiedPack.Questions.FirstOrDefault(question => question.OldID == guid)?.ID;
                        return newKey == null ? default(Guid?) : newKey.Value;
                    })
                    .Where(newGuid => newGuid.HasValue).Select(newGuid => newGuid.Value)
                    .GetString();
            }

            // OldID is cleared only after both passes, since each pass reads the other side's
            // OldID values.
            foreach (var question in this.CopiedPack.Questions)
            {
                question.OldID = null;
            }
            foreach (var answer in this.CopiedPack.Answers)
            {
                answer.OldID = null;
            }
        }
        catch (Exception ex)
        {
            this._Logger.Log(ex, LogLevel.Normal);
        }


        this._IsCut = false;
        this._ShowNotification("_PackCopied");
    }

    #endregion
    #region Cut

    /// <summary>
    /// The live instance is held, not a clone, and the tree is unchanged until a paste moves it;
    /// packs have no cut method.
    /// </summary>
    public void CutCommand(IxrelioCommand obj)
    {
        this.CopiedCommand = obj;

        this._IsCut = true;
        this._ShowNotification("_CommandCutted");
    }
    public void CutCategory(PackCategory obj)
    {
        this.CopiedCategory = obj;

        this._IsCut = true;
        this._ShowNotification("_CategoryCutted");
    }

    #endregion
    #region Export

    /// <summary>
    /// Serialises a new command carrying only Actions, Phrases and State, so Order is not exported;
    /// no clone is needed because only the JSON leaves. Any exception is swallowed with no
    /// notification.
    /// </summary>
    public void ExportCommand(IxrelioCommand ixrelioCommand)
    {
        if (ixrelioCommand == null) return;

        try
        {
            var json = JsonConvert.SerializeObject(new IxrelioCommand
            {
                Actions = ixrelioCommand.Actions,
                Phrases = ixrelioCommand.Phrases,
                State = CommandState.Copy,
            });
            ClipboardAccess.SetText(json);

            this._ShowNotification("_CommandExported");
        }
        catch
        { }
    }
    #endregion

    #region Import

    /// <summary>
    /// The clipboard text is deserialised into a new command and inserted just after the anchor in
    /// the first category that holds it. A null clipboard text or an anchor found in no category
    /// ends the method silently; any exception shows _CommandImportFail, notified as Normal but
    /// logged as Error.
    /// </summary>
    public void ImportCommandAfter(IxrelioCommand ixrelioCommand)
    {
        if (ixrelioCommand == null) return;

        try
        {
            var json = ClipboardAccess.GetText();
            if (json == null) return;

            var command = JsonConvert.DeserializeObject<IxrelioCommand>(json);

            var packCategory = Settings.Data.Packs
                .SelectMany(pack => pack.Categories)
                .FirstOrDefault(category => category.Commands.Contains(ixrelioCommand));

            if (packCategory != null)
            {
                var indexOfCommand = packCategory.Commands.IndexOf(ixrelioCommand);
                packCategory.Commands.Insert(indexOfCommand + 1, command);
                packCategory.Commands.Order();

                this._ShowNotification("_CommandImported");
            }
        }
        catch
        {
            var strTranslation = ResourceExtensions.GetResource("_CommandImportFail");
            this._Notifier.Notify(strTranslation, NotificationType.Normal, 3, null, false);
            this._Logger.Log(strTranslation, NotificationType.Error, LogLevel.Normal);
        }
    }
    /// <summary>
    /// Same flow as ImportCommandAfter, but the command is appended to the given category instead
    /// of being placed after an anchor.
    /// </summary>
    public void ImportCommandIntoCategory(PackCategory category)
    {
        if (category == null) return;

        try
        {
            var json = ClipboardAccess.GetText();
            if (json == null) return;

            var command = JsonConvert.DeserializeObject<IxrelioCommand>(json);

            category.Commands.Add(command);
            category.Commands.Order();

            this._ShowNotification("_CommandImported");
        }
        catch
        {
            var strTranslation = ResourceExtensions.GetResource("_CommandImportFail");
            this._Notifier.Notify(strTranslation, NotificationType.Normal, 3, null, false);
            this._Logger.Log(strTranslation, NotificationType.Error, LogLevel.Normal);
        }
    }

    #endregion
    #region Paste

    public void PasteCommandAfter(IxrelioCommand ixrelioCommand)
    {
        // Copy mode needs only the target's category; cut mode also needs the category that still
        // holds the cut command.
        if (!IsCommandCopied || ixrelioCommand == null) return;

        // When moving, the index is read before removal. If source and target share a category and
        // the cut command sits above the target or is the target, removing it shifts the target up
        // one, so the index is lowered by one and the command still lands right after the target.
        if (this._IsCut)
        {
            var packCategory = Settings.Data.Packs.SelectMany(pack => pack.Categories).FirstOrDefault(category => category.Commands.Contains(ixrelioCommand));
            var copiedCategory = Settings.Data.Packs.SelectMany(pack => pack.Categories).FirstOrDefault(category => category.Commands.Contains(CopiedCommand));

            // When either lookup fails, for example because the cut command was deleted after
            // being cut, nothing changes and the clipboard keeps the command.
            if (packCategory != null && copiedCategory != null)
            {
                var indexOfCommand = packCategory.Commands.IndexOf(ixrelioCommand);
                // Example: commands A, B, C with A cut and C as target. The index 2 becomes 1,
                // removing A leaves B, C, and inserting at 2 gives B, C, A. Pasting B after itself
                // turns 1 into 0, then B is reinserted at 1, so the order stays unchanged.
                if (packCategory == copiedCategory && packCategory.Commands.IndexOf(CopiedCommand) <= indexOfCommand)
                {
                    indexOfCommand--;
                }
                copiedCategory.Commands.Remove(CopiedCommand);
                packCategory.Commands.Insert(indexOfCommand + 1, CopiedCommand);

                packCategory.Commands.Order();
                copiedCategory.Commands.Order();

                // A move consumes the clipboard; the setter also clears the other kinds and raises
                // the change notifications.
                this.CopiedCommand = null;
                this._IsCut = false;
                this._ShowNotification("_CommandPasted");
            }
        }
        else
        {
            // Copy mode inserts the held instance itself and keeps the clipboard.
            var packCategory = Settings.Data.Packs.SelectMany(pack => pack.Categories).FirstOrDefault(category => category.Commands.Contains(ixrelioCommand));

            if (packCategory != null)
            {
                var indexOfCommand = packCategory.Commands.IndexOf(ixrelioCommand);
                packCategory.Commands.Insert(indexOfCommand + 1, CopiedCommand);

                packCategory.Commands.Order();

                this._ShowNotification("_CommandPasted");
            }
        }
    }
    /// <summary>
    /// Inserts at index 0, the top of the category, so cut mode needs no index adjustment. If the
    /// cut command lies in no category, nothing happens.
    /// </summary>
    public void PasteCommandIntoCategory(PackCategory packCategory)
    {
        if (!IsCommandCopied || packCategory == null) return;

        if (this._IsCut)
        {
            var copiedCategory = Settings.Data.Packs.SelectMany(pack => pack.Categories).FirstOrDefault(category => category.Commands.Contains(CopiedCommand));
            if (copiedCategory != null)
            {
                copiedCategory.Commands.Remove(CopiedCommand);
                packCategory.Commands.Insert(0, CopiedCommand);

                packCategory.Commands.Order();
                copiedCategory.Commands.Order();

                this.CopiedCommand = null;
                this._IsCut = false;
                this._ShowNotification("_CommandPasted");
            }
        }
        else
        {
            packCategory.Commands.Insert(0, CopiedCommand);
            packCategory.Commands.Order();
            this._ShowNotification("_CommandPasted");
        }
    }
    /// <summary>
    /// The command goes to the top of the pack's first category. First throws
    /// InvalidOperationException when the pack has no categories, and nothing here catches it; the
    /// null check only covers a null first entry.
    /// </summary>
    public void PasteCommandIntoPack(Pack pack)
    {
        if (!IsCommandCopied || pack == null) return;

        if (this._IsCut)
        {
            var packCategory = pack.Categories.First();
            var copiedCategory = Settings.Data.Packs.SelectMany(item => item.Categories).FirstOrDefault(category => category.Commands.Contains(CopiedCommand));

            if (packCategory != null && copiedCategory != null)
            {
                copiedCategory.Commands.Remove(CopiedCommand);
                packCategory.Commands.Insert(0, CopiedCommand);
                packCategory.Commands.Order();
                copiedCategory.Commands.Order();

                this.CopiedCommand = null;
                this._IsCut = false;
                this._ShowNotification("_CommandPasted");
            }
        }
        else
        {
            var packCategory = pack.Categories.First();
            if (packCategory != null)
            {
                packCategory.Commands.Insert(0, CopiedCommand);
                packCategory.Commands.Order();

                this._ShowNotification("_CommandPasted");
            }
        }
    }

    /// <summary>
    /// The category that holds ixrelioCommand decides where the pasted category lands. If the
    /// target pack already has a category with the same Name, the commands are merged into it
    /// instead of adding a second category.
    /// </summary>
    public void PasteCategoryAfterCommand(IIxrelioCommand ixrelioCommand)
    {
        if (!this.IsPackCategoryCopied || ixrelioCommand == null) return;

        if (this._IsCut)
        {
            // The anchor command's category decides both the target pack and the insertion point;
            // the cut category's current pack is found separately.
            var commandCategory = Settings.Data.Packs.SelectMany(item => item.Categories).FirstOrDefault(category => category.Commands.Contains(ixrelioCommand));
            if (commandCategory != null)
            {
                var pack = Settings.Data.Packs.FirstOrDefault(item => item.Categories.Contains(CopiedCategory));
                var newPack = Settings.Data.Packs.FirstOrDefault(item => item.Categories.Contains(commandCategory));

                if (pack != null && newPack != null)
                {
                    // On a merge only the commands move. The cut category object is removed from
                    // its old pack, so it is discarded. As with commands, the anchor's index is read
                    // before removal and lowered by one when the cut category sits at or above it.
                    var newPackCategory = newPack.Categories.FirstOrDefault(category => category != CopiedCategory && category.Name == CopiedCategory.Name);
                    var indexOfNewPackCategory = newPack.Categories.IndexOf(commandCategory);
                    // Example: categories X, Y, Z with X cut and Z as the anchor category. The
                    // index 2 becomes 1, removing X leaves Y, Z, and inserting at 2 gives Y, Z, X.
                    if (newPack == pack && pack.Categories.IndexOf(CopiedCategory) <= indexOfNewPackCategory) indexOfNewPackCategory--;
                    pack.Categories.Remove(CopiedCategory);
                    if (newPackCategory == null)
                    {
                        newPack.Categories.Insert(indexOfNewPackCategory + 1, CopiedCategory);
                        newPack.Categories.Order();
                    }
                    else
                    {
                        // The commands are appended after any already there, and the removed
                        // category still holds references to them.
                        newPackCategory.Commands.AddRange(CopiedCategory.Commands.ToArray());
                        newPackCategory.Commands.Order();
                    }
                    // The source pack is ordered in both branches because the cut category was
                    // removed from it.
                    pack.Categories.Order();

                    this.CopiedCategory = null;
                    this._IsCut = false;
                    this._ShowNotification("_CategoryPasted");
                }
            }
        }
        else
        {
            // Copy mode needs no index adjustment since nothing is removed; the held category
            // instance itself is inserted or merged, and the clipboard is kept.
            var pack = Settings.Data.Packs.FirstOrDefault(item => item.Categories.SelectMany(category => category.Commands).Contains(ixrelioCommand));
            var commandCategory = Settings.Data.Packs.SelectMany(item => item.Categories).FirstOrDefault(category => category.Commands.Contains(ixrelioCommand));
            if (pack != null && commandCategory != null)
            {
                var newPackCategory = pack.Categories.FirstOrDefault(category => category.Name == CopiedCategory.Name);
                if (newPackCategory == null)
                {
                    var indexOfNewPackCategory = pack.Categories.IndexOf(commandCategory);
                    pack.Categories.Insert(indexOfNewPackCategory + 1, CopiedCategory);
                    pack.Categories.Order();
                }
                else
                {
                    newPackCategory.Commands.AddRange(CopiedCategory.Commands.ToArray());
                    newPackCategory.Commands.Order();
                }

                this._ShowNotification("_CategoryPasted");
            }
        }
    }
    /// <summary>
    /// Works like PasteCategoryAfterCommand, but the anchor is the category itself, so its pack is
    /// found directly by Categories.Contains.
    /// </summary>
    public void PasteCategoryAfterCategory(PackCategory packCategory)
    {
        if (!this.IsPackCategoryCopied || packCategory == null) return;

        if (this._IsCut)
        {
            var pack = Settings.Data.Packs.FirstOrDefault(item => item.Categories.Contains(CopiedCategory));
            var targetPack = Settings.Data.Packs.FirstOrDefault(item => item.Categories.Contains(packCategory));

            if (pack != null && targetPack != null)
            {
                var newPackCategory = targetPack.Categories.FirstOrDefault(category => category != CopiedCategory && category.Name == CopiedCategory.Name);
                var indexOfNewPackCategory = targetPack.Categories.IndexOf(packCategory);
                if (targetPack == pack && pack.Categories.IndexOf(CopiedCategory) <= indexOfNewPackCategory) indexOfNewPackCategory--;
                pack.Categories.Remove(CopiedCategory);
                if (newPackCategory == null)
                {
                    targetPack.Categories.Insert(indexOfNewPackCategory + 1, CopiedCategory);
                    targetPack.Categories.Order();
                }
                else
                {
                    newPackCategory.Commands.AddRange(CopiedCategory.Commands.ToArray());
                    newPackCategory.Commands.Order();
                }
                pack.Categories.Order();

                this.CopiedCategory = null;
                this._IsCut = false;
                this._ShowNotification("_CategoryPasted");
            }
        }
        else
        {
            var pack = Settings.Data.Packs.FirstOrDefault(item => item.Categories.Contains(packCategory));

            if (pack != null)
            {
                var newPackCategory = pack.Categories.FirstOrDefault(category => category.Name == CopiedCategory.Name);
                if (newPackCategory == null)
                {
                    var indexOfNewPackCategory = pack.Categories.IndexOf(packCategory);
                    pack.Categories.Insert(indexOfNewPackCategory + 1, CopiedCategory);
                    pack.Categories.Order();
                }
                else
                {
                    newPackCategory.Commands.AddRange(CopiedCategory.Commands.ToArray());
                    newPackCategory.Commands.Order();
                }

                this._ShowNotification("_CategoryPasted");
            }
        }
    }
    /// <summary>
    /// Pastes at the top of the pack, index 0, so a cut needs no index adjustment; a category with
    /// the same Name in the target still takes a merge instead.
    /// </summary>
    public void PasteCategoryIntoPack(Pack pack)
    {
        if (!this.IsPackCategoryCopied || pack == null) return;

        if (this._IsCut)
        {
            var copiedPack = Settings.Data.Packs.FirstOrDefault(item => item.Categories.Contains(CopiedCategory));

            if (copiedPack != null)
            {
                // The cut category itself is excluded so it does not match its own name when the
                // source and target pack are the same.
                var newPackCategory = pack.Categories.FirstOrDefault(category => category != CopiedCategory && category.Name == CopiedCategory.Name);
                copiedPack.Categories.Remove(CopiedCategory);
                if (newPackCategory == null)
                {
                    pack.Categories.Insert(0, CopiedCategory);
                    pack.Categories.Order();
                }
                else
                {
                    newPackCategory.Commands.AddRange(CopiedCategory.Commands.ToArray());
                    newPackCategory.Commands.Order();
                }
                copiedPack.Categories.Order();

                this.CopiedCategory = null;
                this._IsCut = false;
                this._ShowNotification("_CategoryPasted");
            }
        }
        else
        {
            var newPackCategory = pack.Categories.FirstOrDefault(category => category.Name == CopiedCategory.Name);
            if (newPackCategory == null)
            {
                pack.Categories.Insert(0, CopiedCategory);
                pack.Categories.Order();
            }
            else
            {
                newPackCategory.Commands.AddRange(CopiedCategory.Commands.ToArray());
                newPackCategory.Commands.Order();
            }
            this._ShowNotification("_CategoryPasted");
        }
    }

    /// <summary>
    /// A null pack appends the copy at the end. Otherwise the copy goes after the given pack; a
    /// pack not in the list gives IndexOf -1, so the copy lands at index 0.
    /// </summary>
    public void PastePackAfter(Pack pack)
    {
        if (!this.IsPackCopied) return;

        // A pack pasted before is in the list already, so a fresh copy of it is pasted instead of
        // the same instance a second time.
        if (Settings.Data.Packs.Contains(this.CopiedPack)) this.CopyPack(this.CopiedPack);

        // The pasted pack always gets a unique name built from the _NewPack resource against the
        // current names, so the source name is not kept; when a re-copy ran above, it also showed
        // its own _PackCopied notification.
        var names = Settings.Data.Packs.Select(item => item.Name).ToArray();
        this.CopiedPack.Name = ResourceExtensions.UniqueName(ResourceExtensions.GetResource("_NewPack"), names);
        this.CopiedPack.UpdateIsEnabled();

        // A device culture, when set, overrides the culture taken from the source pack.
        if (Settings.Device.State.Culture != null)
        {
            this.CopiedPack.Culture = Settings.Device.State.Culture;
        }

        if (pack == null)
        {
            // The clipboard is not cleared here, so a later paste inserts a fresh copy (see above).
            Settings.Data.Packs.Add(this.CopiedPack);
        }
        else
        {
            var indexOfCopiedPack = Settings.Data.Packs.IndexOf(pack);
            Settings.Data.Packs.Insert(indexOfCopiedPack + 1, CopiedPack);
        }
        Settings.Data.Packs.Order();

        this._ShowNotification("_PackPasted");
    }
    #endregion

    #region Delete

    /// <summary>
    /// Removes the command from the first category holding it. The clipboard is not touched, so if
    /// this command was cut, a later paste finds no source category and does nothing.
    /// </summary>
    public void DeleteCommand(IxrelioCommand ixrelioCommand)
    {
        var packCategory = Settings.Data.Packs.SelectMany(pack => pack.Categories).FirstOrDefault(category => category.Commands.Contains(ixrelioCommand));
        if (packCategory != null)
        {
            packCategory.Commands.Remove(ixrelioCommand);

            this._ShowNotification("_CommandDeleted");
        }
    }
    public void DeleteCategory(PackCategory packCategory)
    {
        var pack = Settings.Data.Packs.FirstOrDefault(item => item.Categories.Contains(packCategory));

        if (pack != null)
        {
            pack.Categories.Remove(packCategory);

            this._ShowNotification("_CategoryDeleted");
        }
    }
    /// <summary>
    /// The notification is shown even when the pack was not in the list.
    /// </summary>
    public void DeletePack(Pack pack)
    {
        Settings.Data.Packs.Remove(pack);
        this._ShowNotification("_PackDeleted");
    }
    #endregion
}
