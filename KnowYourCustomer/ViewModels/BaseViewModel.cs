/*
 * Shared base for the view models here: bindable state with change notification, optional page
 * navigation, and a per-module JSON cache on disk. Properties either go through SetProperty, which
 * ignores equal values and raises PropertyChanging then PropertyChanged, or assign directly and
 * raise PropertyChanged on every set. The navigation helpers do nothing while Navigation is null.
 * The cache file name comes from GetModuleModel, which subclasses override. CacheSave writes the
 * given object, or CacheModelBuild's result, as JSON. CacheRecover reads it back into T and falls
 * back to default(T).
 */
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Models;
using KnowYourCustomer.Services;
using TALNEVEX.Mobile.Modules;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace KnowYourCustomer.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public const string CanLoadMorePropertyName = "CanLoadMore";
        public const string IsBusyPropertyName = "IsBusy";
        public const string TitlePropertyName = "Title";
        public const string SubtitlePropertyName = "Subtitle";
        public const string IconPropertyName = "Icon";
        private bool _canLoadMore;
        private string _icon;
        private bool _isBusy;
        private bool _isError;
        private bool _enableNext;
        private bool _dataAlreadyFilled;
        private CommonStatus _commonStatus;
        private string _subTitle = string.Empty;
        private string _title = string.Empty;
        private string _description = string.Empty;
        private string _groupTitle = string.Empty;
        private string _groupTitleSub = string.Empty;

        /// <summary>
        /// Expression-bodied, so the store is looked up through DependencyService on every read
        /// rather than kept in a field.
        /// </summary>
        public IDataStore<Item> DataStore => DependencyService.Get<IDataStore<Item>>();
        public INavigation Navigation { get; set; }
        public bool IsInitialized { get; set; }
        public bool CanLoadMore
        {
            get => _canLoadMore;
            set => SetProperty(ref _canLoadMore, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        public bool IsError
        {
            get => _isError;
            set => SetProperty(ref _isError, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Subtitle
        {
            get => _subTitle;
            set => SetProperty(ref _subTitle, value);
        }

        public string Icon
        {
            get => _icon;
            set => SetProperty(ref _icon, value);
        }

        /// <summary>
        /// Unlike the SetProperty-based properties above, this setter and the similar ones below
        /// raise PropertyChanged even when the value has not changed, and never raise
        /// PropertyChanging.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        public string GroupTitle
        {
            get { return _groupTitle; }
            set
            {
                _groupTitle = value;
                OnPropertyChanged(nameof(GroupTitle));
            }
        }
        public string GroupTitleSub
        {
            get { return _groupTitleSub; }
            set
            {
                _groupTitleSub = value;
                OnPropertyChanged(nameof(GroupTitleSub));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Navigation may stay null, for example with the parameterless base() calls in subclasses;
        /// the four push/pop helpers then complete without doing anything.
        /// </summary>
        public BaseViewModel(INavigation navigation = null)
        {
            Navigation = navigation;
        }

        public async System.Threading.Tasks.Task PushModalAsync(Xamarin.Forms.Page page)
        {
            if (Navigation != null)
                await (Navigation.PushModalAsync(page));
        }

        public async System.Threading.Tasks.Task PopModalAsync()
        {
            if (Navigation != null)
                await (Navigation.PopModalAsync());
        }

        public async System.Threading.Tasks.Task PushAsync(Xamarin.Forms.Page page)
        {
            if (Navigation != null)
                await (Navigation.PushAsync(page));
        }

        public async System.Threading.Tasks.Task PopAsync()
        {
            if (Navigation != null)
                await (Navigation.PopAsync());
        }

        /// <summary>
        /// Equal values, as judged by EqualityComparer&lt;U&gt;.Default, return before any callback
        /// or event. For example, setting IsBusy to true twice notifies only once. Otherwise
        /// onChanging sees the new value while the old one is still stored, and onChanged runs
        /// after the store is updated but before PropertyChanged.
        /// </summary>
        protected void SetProperty<U>(ref U backingStore, U value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null,
            Action<U> onChanging = null)
        {
            if (EqualityComparer<U>.Default.Equals(backingStore, value))
                return;

            onChanging?.Invoke(value);
            OnPropertyChanging(propertyName);
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Uses the Xamarin.Forms PropertyChanging types rather than System.ComponentModel, so only
        /// code that subscribes through this event sees the changing notifications.
        /// </summary>
        public event Xamarin.Forms.PropertyChangingEventHandler PropertyChanging;

        public void OnPropertyChanging([CallerMemberName] string propertyName = "")
        {
            PropertyChanging?.Invoke(this, new Xamarin.Forms.PropertyChangingEventArgs(propertyName));
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool EnableNext
        {
            get { return _enableNext; }
            set
            {
                _enableNext = value;
                OnPropertyChanged(nameof(EnableNext));
            }
        }

        public bool DataAlreadyFilled
        {
            get { return _dataAlreadyFilled; }
            set
            {
                _dataAlreadyFilled = value;
                OnPropertyChanged(nameof(DataAlreadyFilled));
            }
        }

        public CommonStatus CommonStatus
        {
            get { return _commonStatus; }
            set
            {
                _commonStatus = value;
                OnPropertyChanged(nameof(CommonStatus));
            }
        }

        /// <summary>
        /// Returns null here, so the cache name has nothing after the prefix unless a subclass
        /// supplies a module model.
        /// </summary>
        public virtual ModuleModel GetModuleModel()
        {
            return null;
        }

        /// <summary>
        /// One file per module, inside the folder for the current access code. For example, module
        /// identifier abc gives Cache_abc.
        /// </summary>
        private string CacheModelFileName => $"Cache_{GetModuleModel()?.ModuleIdentifier}";

        /// <summary>
        /// A null argument, the default, serialises CacheModelBuild() instead. Unlike CacheRecover,
        /// exceptions from writing are not caught here.
        /// </summary>
        public async Task CacheSave(object obj = null)
        {
            await FileHelper.WriteTextAsync(ModuleHelper.CurrentAccessCodeAsPath, CacheModelFileName, JsonConvert.SerializeObject(obj ?? CacheModelBuild()));
        }

        /// <summary>
        /// Overridable hook that chooses what CacheSave stores when it is given no object; the
        /// default is just CommonStatus.
        /// </summary>
        public virtual object CacheModelBuild()
        {
            return CommonStatus;
        }

        /// <summary>
        /// Returns default(T) when the read yields null or empty text, or when reading or
        /// deserialising throws. Such exceptions are logged and not rethrown.
        /// </summary>
        public virtual async Task<T> CacheRecover<T>()
        {
            try
            {
                string json = await FileHelper.ReadTextAsync(ModuleHelper.CurrentAccessCodeAsPath, CacheModelFileName);
                if (!string.IsNullOrEmpty(json))
                    return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
            return default(T);
        }
        /// <summary>
        /// Static, so it is resolved once for the type and shared by every instance and subclass.
        /// </summary>
        private static readonly Common.XamarinForms.Platform.IFileHelper FileHelper = DependencyService.Get<Common.XamarinForms.Platform.IFileHelper>();
    }
}
