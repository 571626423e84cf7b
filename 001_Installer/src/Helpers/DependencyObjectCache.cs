using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Installer.Core.ViewModels;

namespace Installer.Helpers
{
    /// <summary>
    /// Keeps one view per view model instance, and entries are never removed, so a view model shown
    /// again gets back the same view.
    /// </summary>
    internal sealed class DependencyObjectCache
    {
        private readonly ConcurrentDictionary<object, DependencyObject> cache;
        private static readonly DependencyObjectCache instance = new DependencyObjectCache();

        /// <summary>
        /// Gets the singleton <see cref="DependencyObjectCache" /> instance.
        /// </summary>
        public static DependencyObjectCache Instance
        {
            get { return instance; }
        }

        private DependencyObjectCache()
        {
            this.cache = new ConcurrentDictionary<object, DependencyObject>();
        }

        /// <summary>
        /// Gets a <see cref="DependencyObject" /> from the cache by a view model
        /// object and creates it if the cache does not already contain this object in it's internal storage.
        /// </summary>
        /// <param name="viewModel">View model object</param>
        /// <returns>
        /// <see cref="DependencyObject" />
        /// </returns>
        public DependencyObject GetOrAddToCacheByViewModelObject(object viewModel)
        {
            DependencyObject view = null;
            // Runs synchronously on the current thread's dispatcher at Background priority, so the
            // view is set before this method returns.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, (Action) (() =>
            {
                view = this.GetOrAddToCacheByViewModelObjectInternal(viewModel);
            }));
            return view;
        }

        private DependencyObject GetOrAddToCacheByViewModelObjectInternal(object viewModel)
        {
            DependencyObject view = null;
            if (viewModel != null && !this.cache.TryGetValue(viewModel, out view))
            {
                // Uses the DataTemplate keyed by the view model's type or its nearest base type.
                // If neither has one, LoadContent is called on null and throws.
                view = GetTemplate(viewModel.GetType()).LoadContent();
                // Only ViewModelBase instances become the DataContext, and their template root
                // must be a UserControl.
                if (viewModel is ViewModelBase)
                    ((UserControl)view).DataContext = viewModel;
                this.cache.GetOrAdd(viewModel, view);
            }
            return view;
        }

        private static DataTemplate GetTemplate(Type dataType)
        {
            DataTemplate resource = (DataTemplate) Application.Current.Resources[new DataTemplateKey(dataType)];
            if (resource == null && dataType.BaseType != null)
                return DependencyObjectCache.GetTemplate(dataType.BaseType);
            return resource;
        }
    }
}
