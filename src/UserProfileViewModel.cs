/*
 * Presents a user profile's statistics as formatted strings. The avatar is loaded lazily the first
 * time a binding reads Avatar.
 */
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Jaldenex;
using System;
using System.Windows.Media;

class UserProfileViewModel : ModelViewModelBase<UserProfile>
{
  readonly ImageLoader imageLoader;
  public UserProfileViewModel(UserProfile model) : base(model)
  {
    imageLoader = AppBootstrap.ImageLoader;
  }

  private ImageSource avatarImage;

  /// <summary>
  /// Stops Avatar reads from starting overlapping loads.
  /// </summary>
  private bool isAvatarLoading;

  public bool IsAvatarVisible => avatarImage != null;

  public bool IsAvatarLoading
  {
    get => isAvatarLoading;
    private set
    {
      isAvatarLoading = value;
      RaisePropertyChanged(nameof(IsAvatarLoading));
    }
  }
  public string TextDictated => Model.TextDictated.FormatNumber();
  public string VoiceCommandsDone => Model.VoiceCommandsDone.FormatNumber();
  public string WebsiteCommandsDone => Model.WebsiteCommandsDone.FormatNumber();
  public string CommunicationsDone => Model.CommunicationsDone.FormatNumber();
  public string Reputation => Model.Reputation.FormatNumber();
  public string Donated => ((int)Model.Donated).FormatNumber();
  public string Name => Model.Name;
  public ImageSource Avatar
  {
    get
    {
      // Reads made during a load return null without starting another load. If a load finishes
      // with no image, the flag is cleared, so the next read tries again.
      if (avatarImage is null && !IsAvatarLoading)
      {
        LoadAvatar();
      }
      return avatarImage;
    }
  }
  public async void LoadAvatar()
  {
    IsAvatarLoading = true;
    avatarImage = await imageLoader.GetImageAsync(new ImageKey(ImageCategory.User, ImageSize.Regular, Model.ID));
    IsAvatarLoading = false;
    // Change notifications are raised only when an image arrived, since a null result leaves both
    // properties unchanged.
    if (avatarImage != null)
    {
      RaisePropertyChanged(nameof(IsAvatarVisible), nameof(Avatar));
    }
  }
}
