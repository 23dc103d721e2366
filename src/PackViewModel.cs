/*
 * Wraps a Pack for display and editing, exposing its name, enabled state and small image, plus
 * commands for copy, paste, delete and picking an image. The constructor wires drag-and-drop
 * delegates and clipboard commands, subscribes to the model's IsEnabledChanged event and starts an
 * image load. CleanUp removes that subscription. Choosing an image resizes it, stores it under the
 * same key RefreshImage reads, then reloads it.
 */
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Jaldenex;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

class PackViewModel : ModelViewModelBase<Pack>
{

  public PackViewModel(Pack pack, Action<Pack> deletePackAction) : base (pack)
  {
    var clipboard = AppBootstrap.Clipboard;
    var dragDropController = AppBootstrap.DragDropController;

    GiveFeedback = DragDropHandlers.GiveFeedbackAction;
    StartDragDrop = DragDropHandlers.MouseDownAction;
    // The controller reads the pack itself as the drop target's DataContext.
    DropPack = (element, e) => dragDropController.HandleCommandToPackDrop(new FrameworkElement { DataContext = Model }, e);
    DragPack = dragDropController.HandlePackDrop;
    DeleteCommand = new RelayCommand<Pack>(deletePackAction);
    SelectPackImageCommand = new RelayCommand(SelectPackImage);
    CopyCommand = new RelayCommand(() => clipboard.CopyPack(Model));

    // Each paste command is enabled only while the clipboard reports content of the matching kind:
    // a command, a category or a pack.
    PasteCommandCommand = new RelayCommand(() => clipboard.PasteCommandIntoPack(Model), () => clipboard.IsCommandCopied);
    PasteCategoryCommand = new RelayCommand(() => clipboard.PasteCategoryIntoPack(Model), () => clipboard.IsPackCategoryCopied);
    PastePackCommand = new RelayCommand(() => clipboard.PastePackAfter(Model), () => clipboard.IsPackCopied);

    Model.IsEnabledChanged += Model_IsEnabledChanged;

    RefreshImage();
  }

  /// <summary>
  /// Relays enable changes made directly on the model, so bindings to IsEnabled update.
  /// </summary>
  private void Model_IsEnabledChanged(object sender, EventArgs e)
  {
    RaisePropertyChanged(nameof(IsEnabled));
  }

  public Guid ID => Model.ID;
  public BitmapImage Image
  {
    get => image;
    set
    {
      if (image == value)
      {
        return;
      }

      image = value;
      // IsImageLoaded is derived from image, so both names are raised together.
      RaisePropertyChanged(nameof(Image), nameof(IsImageLoaded));
    }
  }
  public bool IsImageLoaded => image != null;

  public bool IsEnabled
  {
    get => Model.IsEnabled;
    set
    {
      Model.IsEnabled = value;
      RaisePropertyChanged(nameof(IsEnabled));
    }
  }
  public string Name
  {
    get => Model.Name;
    set
    {
      Model.Name = value;
      RaisePropertyChanged(nameof(Name));
    }
  }
  public override void CleanUp()
  {
    Model.IsEnabledChanged -= Model_IsEnabledChanged;
    base.CleanUp();
  }
  /// <summary>
  /// Declared async void, so callers cannot await the load and the image appears whenever the
  /// loader finishes.
  /// </summary>
  public async void RefreshImage()
  {
    Image = await AppBootstrap.ImageLoader.GetImageAsync(new ImageKey(ImageCategory.Pack, ImageSize.Small, Model.ID));
  }

  public async void SelectPackImage()
  {
    try
    {
      var dialog = new ImageFile();
      if (dialog.ShowDialog() == true)
      {
        // File reading, the 64-pixel crop-resize and the save run off the UI thread. Any failure
        // there yields false instead of reaching the outer catch.
        bool imageSet = await Task.Run(() =>
        {
          try
          {
            // FileShare.ReadWrite lets the file be opened even while another process has it open
            // for writing.
            using (var imageStream = new System.IO.FileStream(dialog.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
              using (var resized = ImageResizeUtil.CropResizeImageStream(imageStream, 64))
              {
                AppBootstrap.ImageLoader.SaveImage(new ImageKey(ImageCategory.Pack, ImageSize.Small, Model.ID), resized.ToArray());
              }
            }
            return true;
          }
          catch
          {
            return false;
          }
        });

        // The image is reloaded after a 100 ms pause whether or not the save succeeded.
        await Task.Delay(100);
        RefreshImage();
      }
    }
    catch (Exception ex)
    {
      AppBootstrap.Logger.Log(ex);
    }
  }

  public ICommand CopyCommand { get; }

  public ICommand PasteCommandCommand { get; }

  public ICommand PasteCategoryCommand { get; }

  public ICommand PastePackCommand { get; }

  public ICommand DeleteCommand { get; }

  public ICommand SelectPackImageCommand { get; }


  private BitmapImage image;

  public Action<FrameworkElement, GiveFeedbackEventArgs> GiveFeedback { get; }
  public Action<FrameworkElement, MouseButtonEventArgs> StartDragDrop { get; }
  public Action<FrameworkElement, System.Windows.DragEventArgs> DropPack { get; }
  public Action<FrameworkElement, System.Windows.DragEventArgs> DragPack { get; }
}
