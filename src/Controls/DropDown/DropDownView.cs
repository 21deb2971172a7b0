/*
 * Shows a bindable list of SpinnerModel items as a context-menu flyout attached to the view, and
 * reports the chosen item through SelectedItem. When ItemsSource is replaced, the property-changed
 * handler moves the CollectionChanged subscription to the new collection and rebuilds the flyout.
 * Later edits to that collection either append entries or rebuild both the flyout and the
 * _spinnerModels mirror. Items are deduplicated by EnumValue, so only the first item with a given
 * value gets an entry. Picking an entry runs _selectItemCommand, which sets SelectedItem, while
 * SelectCommand only raises ViewTapped.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;

namespace MasterLink.Controls.DropDown;

public class DropDownView : ContentView
{
    /// <summary>
    /// Shared by every flyout entry; it is created in the constructor, before any items can be
    /// added, so each entry gets a non-null command.
    /// </summary>
    private ICommand _selectItemCommand;

    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource),
            typeof(ObservableCollection<SpinnerModel>),
            typeof(DropDownView), null, BindingMode.TwoWay, propertyChanged: ItemsSourcePropertyChanged);

    /// <summary>
    /// With OneWayToSource, the view pushes the chosen item out to the bound source and never reads
    /// a value back from it.
    /// </summary>
    public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(nameof(SelectedItem),
            typeof(SpinnerModel), typeof(DropDownView), null, BindingMode.OneWayToSource);

    public static readonly BindableProperty IsDropDownOpenedProperty =
        BindableProperty.Create(nameof(IsDropDownOpened),
            typeof(bool), typeof(DropDownView), null, BindingMode.TwoWay);

    public static readonly BindableProperty FontSizeProperty =
        BindableProperty.Create(nameof(FontSize),
            typeof(double), typeof(DropDownView), 16d, BindingMode.TwoWay);

    private readonly MenuFlyout _menuFlyout = new MenuFlyout();
    /// <summary>
    /// Mirrors the items already in the flyout so duplicates can be detected; it is always cleared
    /// together with _menuFlyout to keep the two in step.
    /// </summary>
    private readonly List<SpinnerModel> _spinnerModels = [];

    public DropDownView()
    {
        // Invoking this does not choose an item; choices go through _selectItemCommand on the
        // flyout entries.
        SelectCommand = new Command(OnSelect);
        InitDropDownPartial();
    }

    public event EventHandler? ViewTapped;

    public ObservableCollection<SpinnerModel> ItemsSource
    {
        get => (ObservableCollection<SpinnerModel>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public SpinnerModel SelectedItem
    {
        get => (SpinnerModel)GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public bool IsDropDownOpened
    {
        get => (bool)GetValue(IsDropDownOpenedProperty);
        set => SetValue(IsDropDownOpenedProperty, value);
    }

    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    public ICommand SelectCommand { get; }

    private static void ItemsSourcePropertyChanged(BindableObject bindable, object oldValue,
        object newValue)
    {
        ItemsSourcePropertyChangedPartial(bindable, oldValue, newValue);
    }

    private void OnSelect(object obj)
    {
        ViewTapped?.Invoke(this, null);
        OnItemTappedPartial();
    }

    private void OnItemTappedPartial()
    {
    }

    private void InitDropDownPartial()
    {
        // Attaches the initially empty flyout as this view's context menu; AddNewItems fills it
        // later.
        FlyoutBase.SetContextFlyout(this, _menuFlyout);
        _selectItemCommand = new Command<SpinnerModel>(OnSelectItemCommand);
    }

    private static void ItemsSourcePropertyChangedPartial(BindableObject bindable,
        object oldValue, object newValue)
    {
        if (bindable is DropDownView dropdownview)
        {
            // Detaching from the old collection first stops its later changes from editing this
            // view's menu.
            if (oldValue is ObservableCollection<SpinnerModel> oldCollection)
                oldCollection.CollectionChanged -= dropdownview.CollectionChanged;

            // A null or non-matching new value clears both lists, leaving an empty menu.
            if (newValue is ObservableCollection<SpinnerModel> collection)
                dropdownview.SubscribeToEvents(collection);
            else dropdownview.UnsubscribeFromEvents();
        }
    }

    private void OnSelectItemCommand(SpinnerModel model)
    {
        // Because of OneWayToSource, setting this pushes the model to whatever SelectedItem is
        // bound to.
        SelectedItem = model;
    }

    private void CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // New items are appended at the end; AddNewItems drops any whose EnumValue is
                // already present.
                AddNewItems(e.NewItems!.OfType<SpinnerModel>());
                break;
            case NotifyCollectionChangedAction.Reset:
                // Reset is raised, for example, by ObservableCollection.Clear, which leaves
                // nothing to re-read, so both lists are simply emptied.
                _menuFlyout.Clear();
                _spinnerModels.Clear();
                break;
            // Removed, replaced or moved items: both lists are filled again from the collection.
            case NotifyCollectionChangedAction.Remove:
            case NotifyCollectionChangedAction.Replace:
            case NotifyCollectionChangedAction.Move:
                _menuFlyout.Clear();
                _spinnerModels.Clear();
                AddNewItems(ItemsSource);
                break;
        }
    }

    private void UnsubscribeFromEvents()
    {
        _menuFlyout.Clear();
        _spinnerModels.Clear();
        if (ItemsSource != null)
            ItemsSource.CollectionChanged -= CollectionChanged;
    }

    private void SubscribeToEvents(ObservableCollection<SpinnerModel> collection)
    {
        // During the property-changed callback, ItemsSource already holds the new collection, so
        // this subscribes the same collection that is passed in.
        ItemsSource.CollectionChanged += CollectionChanged;
        _spinnerModels.Clear();
        _menuFlyout.Clear();
        AddNewItems(collection);
    }

    private void AddNewItems(IEnumerable<SpinnerModel> collection)
    {
        foreach (var item in collection)
        {
            // Example: items with EnumValue A, B, A produce two entries, A and B, and the second A
            // is skipped. The scan is linear, so adding n items costs up to n² comparisons.
            if (_spinnerModels.Any(x => x.EnumValue.Equals(item.EnumValue)))
                continue;

            _spinnerModels.Add(item);
            // The item doubles as CommandParameter, so choosing this entry sets SelectedItem to
            // exactly this item; its label comes from ToString.
            _menuFlyout.Add(new MenuFlyoutItem
            {
                BindingContext = item,
                Command = _selectItemCommand,
                CommandParameter = item,
                Text = item.ToString()
            });
        }
    }
}
