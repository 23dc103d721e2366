/*
 * Presents one scheduled event as a list row and re-announces its countdown text every second
 * until CleanUp stops the loop. Remove deletes the event from the saved settings list.
 */
using Jaldenex;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;

internal class EventItemViewModel : ModelViewModelBase<ScheduleParser>
{
    private bool stopped;
    private readonly ICommand removeCommand;

    public ICommand RemoveCommand
    {
        get
        {
            return removeCommand;
        }
    }

    public EventItemViewModel(ScheduleParser model)
        : base(model)
    {
        removeCommand = new RelayCommand(Remove);
        // The loop starts with the object and runs on its own, since nothing awaits it.
        RefreshLoop();
    }

    private async void RefreshLoop()
    {
        while (!stopped)
        {
            RaisePropertyChangedExplicit("HowMuch");
            await Task.Delay(1000);
        }
    }

    public string HowMuch
    {
        get
        {
            TimeSpan countdown = base.Model.ResultDate - ScheduleParser.Clock();
            // Days is the whole-day part, so a gap of 24 hours or more ahead shows the full date.
            // A gap of 3 h 5 min 7 s shows "03:05:07".
            if (countdown.Days > 0)
            {
                return When;
            }

            return countdown.ToString("hh\\:mm\\:ss");
        }
    }

    public string When
    {
        get
        {
            return base.Model.ResultDate.ToString(CultureInfo.CurrentCulture);
        }
    }

    public string What
    {
        get
        {
            return CommandExtensions.JoinParameters(base.Model.Actions);
        }
    }

    public override void CleanUp()
    {
        stopped = true;
        base.CleanUp();
    }

    private void Remove()
    {
        AppBootstrap.SettingsRoot.Data.Events.Remove(base.Model);
    }
}
