using System;
using Ixrelio.Common.Enums;

namespace Ixrelio.Common.Model.Interface
{
    /// <summary>
    /// An achievement of a user. Its name and description are resources keyed by Code.
    /// </summary>
    public interface IAchievement
    {
        string Code { get; }
        AchievementColor Color { get; }
        DateTime AchieveDate { get; }
    }
}
