/*
 * Built from the model alone, it marks the model as removed. Built with a server copy, it keeps
 * that copy and leaves IsRemoved false.
 */
using Jaldenex;

abstract class ModelRemovalViewModel<T> : ModelViewModelBase<T> where T : class
{
  protected ModelRemovalViewModel(T model) : base(model)
  {
    IsRemoved = true;
  }

  protected ModelRemovalViewModel(T model, T serverModel) : base(model)
  {
    ServerModel = serverModel;
  }

  public T ServerModel { get; }

  public bool IsRemoved { get; }
}
