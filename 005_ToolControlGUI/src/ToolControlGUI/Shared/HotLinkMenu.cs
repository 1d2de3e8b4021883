/*
 * Attaches to a list control a context menu whose items are rebuilt each time it opens. Setting
 * IsEnabled installs an empty ContextMenu and the opening handler. On opening, the selected rows
 * that implement IHotLinkListProvider supply their options, the converter turns them into menu
 * view models, and CreateMenuItem builds nested MenuItems from them. A click runs Execute with the
 * Info found on the element, which it takes from the nearest ancestor that sets it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Common;
using GuiShared.Events;
using ToolControlGUI.Tools;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared
{
    //  The hot link menu of a list's selected rows (IHotLinkListProvider), made by HotLinkOptionToMenuItemConverter: a jump
    //  is published as a HotLinkRequestEvent, a mass edit is started; Info is set once on the window and inherited
    public static class HotLinkMenu
    {
        /// <summary>
        /// Inherits lets a value set on an outer element reach every list inside it without being
        /// set on each one; GetInfo reads that inherited value.
        /// </summary>
        public static readonly DependencyProperty InfoProperty = DependencyProperty.RegisterAttached("Info", typeof(IDisplayManagerInfo), typeof(HotLinkMenu),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// OnIsEnabledChanged runs only when the value changes, so setting false on an element that
        /// was never enabled does nothing.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(HotLinkMenu),
            new PropertyMetadata(false, OnIsEnabledChanged));

        public static IDisplayManagerInfo GetInfo(DependencyObject element) => (IDisplayManagerInfo)element.GetValue(InfoProperty);
        public static void SetInfo(DependencyObject element, IDisplayManagerInfo value) => element.SetValue(InfoProperty, value);
        public static bool GetIsEnabled(DependencyObject element) => (bool)element.GetValue(IsEnabledProperty);
        public static void SetIsEnabled(DependencyObject element, bool value) => element.SetValue(IsEnabledProperty, value);

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                // The handler is removed before any add, so switching IsEnabled to true again
                // leaves a single handler; when turned off, the handler stays removed.
                element.ContextMenuOpening -= OnContextMenuOpening;
                if ((bool)e.NewValue)
                {
                    // The menu starts empty and its items are built at each opening.
                    element.ContextMenu = new ContextMenu();
                    element.ContextMenuOpening += OnContextMenuOpening;
                }
            }
        }

        private static void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var element = (FrameworkElement)sender;
            IDisplayManagerInfo info = GetInfo(element);
            // DataGrid selections come through MultiSelector and ListBox selections through
            // ListBox; any other control yields null and so an empty provider list.
            IList selected = (element as MultiSelector)?.SelectedItems ?? (element as ListBox)?.SelectedItems;
            List<IHotLinkListProvider> providers = selected?.OfType<IHotLinkListProvider>().ToList() ?? new List<IHotLinkListProvider>();
            // Setting Handled stops the menu from opening when no Info is inherited or no selected
            // row can give hot links.
            if (info == null || providers.Count == 0)
            {
                e.Handled = true;
                return;
            }

            // The flag tells each provider whether it is the only row selected; the options of all
            // providers are gathered into one list, e.g. three rows giving two options each yield
            // six.
            var options = providers.SelectMany(p => p.GetHotLinkOptions(providers.Count == 1)).ToList();
            // Items from the previous opening are dropped before rebuilding.
            element.ContextMenu.Items.Clear();
            foreach (HotLinkMenuItemVM item in HotLinkOptionToMenuItemConverter.Convert(options, providers.Count, info))
            {
                element.ContextMenu.Items.Add(CreateMenuItem(item, info));
            }
        }

        private static MenuItem CreateMenuItem(HotLinkMenuItemVM item, IDisplayManagerInfo info)
        {
            var menuItem = new MenuItem { Header = item.Header, IsEnabled = item.IsEnabled };
            // An item with children becomes a submenu built recursively and gets no click handler;
            // only a leaf with CommandData runs something.
            if (item.Children != null)
            {
                foreach (HotLinkMenuItemVM child in item.Children)
                {
                    menuItem.Items.Add(CreateMenuItem(child, info));
                }
            }
            else if (item.CommandData != null)
            {
                menuItem.Click += (s, a) => Execute(item.CommandData, info);
            }
            return menuItem;
        }

        private static void Execute(HotLinkCommandData commandData, IDisplayManagerInfo info)
        {
            // A navigation is chosen before an edit when both are set.
            if (commandData.NavigationOperation != null)
            {
                Log.Write($"Hot link chosen: {commandData.NavigationOperation.LogInfo()}");
                info.EventManager.GetEvent<HotLinkRequestEvent>().Publish(commandData.NavigationOperation);
            }
            else if (commandData.EditOperation != null)
            {
                // The mass edit is launched and then executed inside the error handler under the
                // GuiMassToolEdit location.
                info.ErrorHandlerFactory(() =>
                {
                    ILaunchAndExecute massEdit = MassToolEditFactory.GetHotLinkMassToolEditUpdater(commandData.EditOperation, info);
                    massEdit.Launch();
                    massEdit.Execute();
                }, ConditionLocations.GuiMassToolEdit);
            }
        }
    }
}
