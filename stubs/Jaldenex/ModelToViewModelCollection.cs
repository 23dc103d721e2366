// Stand-in for the outside UI/MVVM library "Jaldenex" (also written "Mikolaitis"):
// an observable list of view models that mirrors an observable list of models, one view model per model,
// following the source's adds, removes, replaces, moves and resets.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Jaldenex
{
    public class ModelToViewModelCollection<TModel, TViewModel> : ObservableCollection<TViewModel>, IDisposable
    {
        readonly Func<TModel, TViewModel> newViewModelFunc;
        ObservableCollection<TModel> source;

        public ModelToViewModelCollection(ObservableCollection<TModel> source, Func<TModel, TViewModel> newViewModelFunc)
        {
            if (newViewModelFunc == null)
                throw new ArgumentNullException(nameof(newViewModelFunc));
            this.newViewModelFunc = newViewModelFunc;
            Attach(source);
        }

        /// <summary>Follows another model list: the current view models are cleaned up and rebuilt from it.</summary>
        public void ReplaceSourceCollection(ObservableCollection<TModel> newSource)
        {
            Detach();
            Attach(newSource);
        }

        /// <summary>Stops following the source and cleans up the view models.</summary>
        public void Dispose()
        {
            Detach();
        }

        void Attach(ObservableCollection<TModel> newSource)
        {
            source = newSource;
            if (source == null)
                return;
            foreach (var model in source)
                Add(newViewModelFunc(model));
            source.CollectionChanged += OnSourceCollectionChanged;
        }

        void Detach()
        {
            if (source != null)
                source.CollectionChanged -= OnSourceCollectionChanged;
            source = null;
            foreach (var viewModel in this)
                CleanUpViewModel(viewModel);
            Clear();
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    InsertModels(e.NewStartingIndex < 0 ? Count : e.NewStartingIndex, e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveViewModels(e.OldStartingIndex, e.OldItems.Count);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    RemoveViewModels(e.OldStartingIndex, e.OldItems.Count);
                    InsertModels(e.NewStartingIndex, e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Move:
                    for (int i = 0; i < e.OldItems.Count; i++)
                        Move(e.OldStartingIndex + i, e.NewStartingIndex + i);
                    break;
                default:
                    Rebuild();
                    break;
            }
        }

        void InsertModels(int index, IList models)
        {
            foreach (TModel model in models)
                Insert(index++, newViewModelFunc(model));
        }

        void RemoveViewModels(int index, int count)
        {
            if (index < 0)
            {
                Rebuild();
                return;
            }
            for (int i = 0; i < count; i++)
            {
                CleanUpViewModel(this[index]);
                RemoveAt(index);
            }
        }

        void Rebuild()
        {
            foreach (var viewModel in this)
                CleanUpViewModel(viewModel);
            Clear();
            foreach (var model in source)
                Add(newViewModelFunc(model));
        }

        static void CleanUpViewModel(TViewModel viewModel)
        {
            (viewModel as ViewModelBase)?.CleanUp();
        }
    }
}
