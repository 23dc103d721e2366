/*
 * Serves as the base for question and answer rows. It wraps an IQA model, keeps three display
 * flags, and exposes four commands built from delegates supplied by the caller. The connect
 * commands are typed on the row view model, while remove and add-child are typed on the model
 * itself.
 */
using System;
using System.Windows.Input;
using Ixrelio.Common.Model.Interface;
using Jaldenex;

internal class QaItemViewModel<T> : ModelViewModelBase<T> where T : class, IQA
{
    private bool _isConnectedTo = false;
    private bool _isConnectedFrom = false;
    private bool _isAddedToPublication = false;
    private readonly ICommand _connectToCommand;
    private readonly ICommand _connectFromCommand;
    private readonly ICommand _removeCommand;
    private readonly ICommand _addChildCommand;

    /// <summary>
    /// Each flag setter returns early when the value is unchanged, so notifications fire only on a
    /// real change.
    /// </summary>
    public bool IsConnectedTo
    {
        get
        {
            return _isConnectedTo;
        }
        set
        {
            if (_isConnectedTo == value)
                return;

            _isConnectedTo = value;
            RaisePropertyChanged("IsConnectedTo");
        }
    }

    public bool IsConnectedFrom
    {
        get
        {
            return _isConnectedFrom;
        }
        set
        {
            if (_isConnectedFrom == value)
                return;

            _isConnectedFrom = value;
            RaisePropertyChanged("IsConnectedFrom");
        }
    }

    public bool IsAddedToPublication
    {
        get
        {
            return _isAddedToPublication;
        }
        set
        {
            if (_isAddedToPublication == value)
                return;

            _isAddedToPublication = value;
            RaisePropertyChanged("IsAddedToPublication");
        }
    }

    public ICommand ConnectToCommand => _connectToCommand;
    public ICommand ConnectFromCommand => _connectFromCommand;
    public ICommand RemoveCommand => _removeCommand;
    public ICommand AddChildCommand => _addChildCommand;

    /// <summary>
    /// The four delegates are handed straight to RelayCommand instances, and each is created once
    /// and never replaced.
    /// </summary>
    public QaItemViewModel(T model, Action<QaItemViewModel<T>> connectToAction, Action<QaItemViewModel<T>> connectFromAction, Action<T> removeAction, Action<T> addChildAction)
        : base(model)
    {
        _connectToCommand = new RelayCommand<QaItemViewModel<T>>(connectToAction);
        _connectFromCommand = new RelayCommand<QaItemViewModel<T>>(connectFromAction);
        _removeCommand = new RelayCommand<T>(removeAction);
        _addChildCommand = new RelayCommand<T>(addChildAction);
    }
}
