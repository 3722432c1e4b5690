/*
 * A template selector with footage and add-footage tile view model properties. Its SelectTemplate
 * ignores both and returns null for every item, so it chooses no template.
 */
using System.Windows;
using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    public class FootageItemSelector : DataTemplateSelector
    {
        public FootageTileViewModel FootageTemplate { get; set; }
        public AddFootageTileViewModel AddFootageTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item,
                                                    DependencyObject container)
        {
            return null;
        }
    }
}
