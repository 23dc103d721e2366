using System;
using Ixrelio.Common.Enums;
using Xunit;

// Image addresses the marketplace and the user profile load through ImageLoader: profile avatars
// (ImageCategory.Avatar) and user avatars (ImageCategory.User) both come from the server's
// UsersData/Avatars folder.
public class ServerApiImageUrlTests
{
    [Fact]
    public void AvatarAndUserImagesShareTheAvatarFolder()
    {
        var api = new ServerApi("http://127.0.0.1:5000/", "http://127.0.0.1:5001/");
        var id = Guid.NewGuid();

        string avatar = api.GetImageUrl(new ImageKey(ImageCategory.Avatar, ImageSize.Regular, id));
        string user = api.GetImageUrl(new ImageKey(ImageCategory.User, ImageSize.Regular, id));

        Assert.StartsWith("http://127.0.0.1:5000/UsersData/Avatars/Regular/", avatar);
        Assert.Equal(avatar, user);
    }
}
