/*
 * Exposes an achievement model for display, building every string and brush from keys passed to
 * VI.wI: the name and description from the achievement code, and the brush from the color's enum
 * name.
 */
using System.Windows;
using Jaldenex;
using Newtonsoft.Json;

[JsonObject( MemberSerialization.OptIn )]
internal class AchievementViewModel : ModelViewModelBase<Ixrelio.Common.Model.Interface.IAchievement>
{
    #region Public Properties

    public string DateString => VI.wI( "_RecieveDate" ) + ": " + Model.AchieveDate.ToNormalDateTimeString( false );

    /// <summary>
    /// Enum.GetName returns null for an undefined color, which leaves the key as just "br_".
    /// </summary>
    public System.Windows.Media.SolidColorBrush ColorBrush => VI.wI<System.Windows.Media.SolidColorBrush>( "br_" + System.Enum.GetName( typeof( Ixrelio.Common.Enums.AchievementColor ), this.Model.Color ) );

    public string Name => VI.wI( "_Ach_" + Model.Code + "_Name" );

    public string Description => VI.wI( "_Ach_" + Model.Code + "_Desc" );

    #endregion

    #region Constructors

    public AchievementViewModel( Ixrelio.Common.Model.Interface.IAchievement model ) : base( model )
    {
    }

    #endregion
}
