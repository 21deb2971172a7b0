/*
 * Menu entry whose IsSelected and Title are generated observable properties that notify bindings,
 * while Id and TargetType are plain properties.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace MasterLink.Models
{
    public partial class MenuItem : ObservableObject
    {
        public string Id { get; set; }

        [ObservableProperty]
        private bool isSelected;

        [ObservableProperty]
        private string title;

        public Type TargetType { get; set; }
    }
}
