using Ixrelio.Common.Model;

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
