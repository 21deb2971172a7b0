using MasterLink.Constants;
using MasterLink.Controls.Items;
using MasterLink.Entities.Models;
using MasterLink.Helpers;
using MasterLink.Managers;
using MasterLink.Services;
using MasterLink.Services.Preferences;
using MasterLink.Services.Testers;
using MasterLink.ViewModels;
using MasterLink.ViewModels.ConnectionBuilder;
using MasterLink.Views.ConnectionBuilder;
using MasterLink.Views.Popups;
using MasterLink.Views.Report;
using MasterLink.Views.Testers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Plugin.BLE.Abstractions.EventArgs;
using MasterLink.Entities;
using MasterLink.Services.Generics;
using MasterLink.Services.Testers.Flip;
using MasterLink.Services.Testers.Flip.Service;
using MasterLink.ViewModels.Testers;
using CommunityToolkit.Maui.Layouts;
using CommunityToolkit.Mvvm.DependencyInjection;
using InputKit.Shared.Helpers;
using MasterLink.Services.Log;
using MasterLink.Services.Testers.Common;
using MasterLink.Services.Testers.Vibro;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using MasterLink.Entities.Enums;
using System;
using MasterLink.Services.Message;
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;
using EventHandler = System.EventHandler;
using MasterLink.Managers.Bluetooth;
using MasterLink.Services.Testers.Flip.Models;

namespace MasterLink.Views.Flyouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementsPage : BaseContentPage
    {
        /// <summary>
        /// Builds the row template for top-level folders. Every row gets the same root folder icon
        /// and shows its item's Name.
        /// </summary>
        private DataTemplate CreateRootNodeTemplate()
        {
            // The factory runs for each row the list creates, so each row gets its own NodeItem
            // and its own tap subscription.
            return new DataTemplate(() =>
            {
                // The Name binding has no explicit source, so it resolves against the
                // BindingContext the list gives this cell.
                var contentViewCell = new NodeItem();
                contentViewCell.StyleId = "ContentViewCell";
                
                ((BindableObject)contentViewCell).SetValue(NodeItem.ImageProperty, ImageSource.FromFile("folder_root.png"));
                // Every created cell sends its taps to the same page handler.
                contentViewCell.TapPressed += new EventHandler<RootNodeListItem>(ContentViewCell_OnTapPressed);
                
                ((BindableObject)contentViewCell).SetBinding(NodeItem.TextProperty, new Binding("Name"));
                
                return contentViewCell;
            });
        }
    }
}
