using System.Collections.Generic;
using System.Linq;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Comparers;

namespace Ixrelio
{
	internal partial class PackCategoryEditor : ModelRemovalViewModel<PackCategory>
	{
		private CommandDiffViewModel[] commands;
		private bool isNameDifferent;
		private bool isOrderDifferent;
		public CommandDiffViewModel[] Commands
		{
			get
			{
				return this.commands;
			}
			set
			{
				this.commands = value;
			}
		}
		public PackCategoryEditor(PackCategory model) : base(model)
		{
		}
		/// <summary>
		/// Compares a local category with its server copy (null for a new category). Each local
		/// command is matched by ID among the commands of every server category; only commands
		/// that differ are kept in Commands.
		/// </summary>
		public PackCategoryEditor(PackCategory model, PackCategory serverModel, IxrelioCommand[] serverCommands) : base(model, serverModel)
		{
			if (ServerModel != null)
			{
				IsNameDifferent = model.Name != ServerModel.Name;
				IsOrderDifferent = model.Order != ServerModel.Order;
			}
			Commands = model.Commands.Select(command => CompareCommand(command, serverCommands.FirstOrDefault(c => c.ID == command.ID))).Where(c => c.IsSomethingDifferent).ToArray();
			IsSelected = IsSomethingDifferent;
		}

		private CommandDiffViewModel CompareCommand(IxrelioCommand command, IxrelioCommand serverCommand)
		{
			var comparison = new CommandDiffViewModel(command, serverCommand);
			if (serverCommand != null)
			{
				comparison.IsPhrasesDifferent = !(command.Phrases ?? new List<string>()).SequenceEqual(serverCommand.Phrases ?? new List<string>());
				comparison.IsActionsDifferent = !command.Actions.SequenceEqual(serverCommand.Actions, CommandActionEqualityComparer.Instance);
				// A command the server keeps in another category was moved here; the move counts
				// as a change of its place, so it is sent with this category.
				comparison.IsOrderDifferent = command.Order != serverCommand.Order || ServerModel == null || ServerModel.Commands.All(c => c.ID != command.ID);
			}
			comparison.IsSelected = comparison.IsSomethingDifferent;
			return comparison;
		}
		public bool IsNameDifferent
		{
			get
			{
				return this.isNameDifferent;
			}
			set
			{
				this.isNameDifferent = value;
			}
		}
		public bool IsOrderDifferent
		{
			get
			{
				return this.isOrderDifferent;
			}
			set
			{
				this.isOrderDifferent = value;
			}
		}
		/// <summary>
		/// Setting either flag raises no change notice for this property.
		/// </summary>
		public bool IsSomethingDifferent
		{
			get
			{
				// A missing ServerModel means the category is new, so it always counts as
				// different, whatever the name and order flags hold.
				return this.ServerModel == null || this.IsNameDifferent || this.IsOrderDifferent;
			}
		}
	}
}
