/*
 * Rating state for any RatingObject: rank, likes, dislikes, vote state, bar proportions and
 * colors. Voted is 1 for a like, -1 for a dislike and 0 for no vote. Like and Dislike update the
 * counts locally first and then send the vote on the thread pool. A failed send is only logged,
 * and the local counts are not rolled back.
 */
using System;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ixrelio.Common.Model;
using Jaldenex;

class RatingViewModelBase<T> : ModelViewModelBase<T> where T : RatingObject
{
    protected readonly ServerApi ratingService;
    protected readonly Logger errorHandler;
    private ICommand _likeCommand;
    private ICommand _dislikeCommand;

    public RatingViewModelBase(T model) : base(model)
    {
        ratingService = AppBootstrap.ApiClient;
        errorHandler = AppBootstrap.Logger;
    }

    public int Rank { get { return Model.Rank; } }

    public int Likes
    {
        get { return Model.Likes; }
        set
        {
            Model.Likes = value;
            // Rank is also notified here because Like and Dislike change Model.Rank directly,
            // without a notifying setter.
            RaisePropertyChanged("Likes", "LikesLength", "Rank");
        }
    }
    public int Dislikes
    {
        get { return Model.Dislikes; }
        set
        {
            Model.Dislikes = value;
            RaisePropertyChanged("Dislikes", "DislikesLength", "Rank");
        }
    }

    public GridLength LikesLength
    {
        get
        {
            // The two bars are star widths as percentages. For example, 3 likes and 1 dislike give
            // 75 and 25. With no votes, both are 1, which makes equal halves. A value outside 0 to
            // 100, which happens with negative counts, falls back to 1.
            double temp = Likes + Dislikes == 0 ? 1 : Likes / (double)(Likes + Dislikes) * 100;
            return new GridLength(temp < 0 || temp > 100 ? 1 : temp, GridUnitType.Star);
        }
    }
    public GridLength DislikesLength
    {
        get
        {
            double temp = Likes + Dislikes == 0 ? 1 : Dislikes / (double)(Likes + Dislikes) * 100;
            return new GridLength(temp < 0 || temp > 100 ? 1 : temp, GridUnitType.Star);
        }
    }

    public int Voted
    {
        get { return Model.Voted; }
        set
        {
            Model.Voted = value;
            RaisePropertyChanged("Voted", "LikeColor", "DislikeColor");
        }
    }

    public SolidColorBrush LikeColor { get { return ResourceExtensions.GetResource<SolidColorBrush>(Voted == 1 ? "br_LogoGreen" : "br_GrayText"); } }

    public SolidColorBrush DislikeColor { get { return ResourceExtensions.GetResource<SolidColorBrush>(Voted == -1 ? "br_LogoRed" : "br_GrayText"); } }

    /// <summary>
    /// Created lazily on first access, and the same instance is returned afterwards.
    /// </summary>
    public ICommand LikeCommand { get { return _likeCommand ?? (_likeCommand = new RelayCommand(Like)); } }

    public ICommand DislikeCommand { get { return _dislikeCommand ?? (_dislikeCommand = new RelayCommand(Dislike)); } }

    private void Like()
    {
        // Repeating the current vote does nothing, so it neither double-counts nor sends a second
        // request.
        if (Voted == 1)
        {
            return;
        }
        // Switching from dislike to like moves the rank by 2, removing the -1 and adding +1. For
        // example, Rank 10 with Voted -1 becomes 12, Likes goes up by one and Dislikes goes down
        // by one.
        Model.Rank += Voted == 0 ? 1 : 2;
        ++Likes;
        Dislikes -= Voted == 0 ? 0 : 1;
        Voted = 1;
        // Voted is already 1 before the request is queued, so the UI changes at once and the
        // network call runs off the UI thread.
        ThreadPool.QueueUserWorkItem(SendLikeViaApi);
    }

    private void SendLikeViaApi(object o)
    {
        try
        {
            ratingService.Vote(Model, 1);
        }
        catch (WebException webEx)
        {
            errorHandler.Log(webEx, LogLevel.Extended);
        }
        catch (Exception ex)
        {
            errorHandler.Log(ex, LogLevel.Extended);
        }
    }

    private void Dislike()
    {
        if (Voted == -1)
        {
            return;
        }
        // This mirrors Like: the rank drops by 1 from no vote, or by 2 when switching from a like.
        Model.Rank -= Voted == 0 ? 1 : 2;
        ++Dislikes;
        Likes -= Voted == 0 ? 0 : 1;
        Voted = -1;
        ThreadPool.QueueUserWorkItem(SendDislikeViaApi);
    }

    private void SendDislikeViaApi(object o)
    {
        try
        {
            ratingService.Vote(Model, -1);
        }
        catch (WebException webEx)
        {
            errorHandler.Log(webEx, LogLevel.Extended);
        }
        catch (Exception ex)
        {
            errorHandler.Log(ex, LogLevel.Extended);
        }
    }
}
