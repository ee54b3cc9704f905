using P7DataCenter.CustomClasses;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PodosatControls
{
    /// <summary>
    /// Puts the captions of the current language on the pages.
    /// </summary>
    public static class MultiLanguageHelper
    {
        /// <summary>
        /// Sets the text of each named element of the panel that has a caption of the page.
        /// </summary>
        public static void InitialiseUserInterface(Panel panel, string page)
        {
            foreach (var caption in Tools.CaptionList.Where(ro => ro.Family == page))
            {
                switch (LogicalTreeHelper.FindLogicalNode(panel, caption.Code))
                {
                    case TextBlock textBlock:
                        textBlock.Text = caption.Display;
                        break;
                    case ContentControl control:
                        control.Content = caption.Display;
                        break;
                }
            }
        }

        /// <summary>
        /// Fills a combo box with the captions of a family, after an empty item where asked, and selects the default code.
        /// </summary>
        public static void FillCombobox(ComboBox combo, string family, string defaultValue, bool addEmptyItem, bool orderByDisplay)
        {
            var items = Tools.CaptionList.Where(ro => ro.Family == family).ToList();
            if (orderByDisplay)
            {
                items = items.OrderBy(ro => ro.Display).ToList();
            }
            if (addEmptyItem)
            {
                items.Insert(0, new CaptionVM() { Family = family, Code = "none", Display = "" });
            }
            combo.DisplayMemberPath = "Display";
            combo.SelectedValuePath = "Code";
            combo.ItemsSource = items;
            combo.SelectedValue = defaultValue;
        }

        /// <summary>
        /// The caption of a family and code in the list; the code itself where there is none.
        /// </summary>
        public static string GetCaption(List<CaptionVM> list, string family, string code)
        {
            return list.FirstOrDefault(ro => ro.Family == family && ro.Code == code)?.Display ?? code;
        }
    }
}
