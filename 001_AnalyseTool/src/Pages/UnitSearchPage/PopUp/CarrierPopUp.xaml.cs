/*
 * Code-behind for the carrier popup. Apart from initialization, it copies the text of a
 * right-clicked grid cell to the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public partial class CarrierPopUp : UserControl
    {
        public CarrierPopUp()
        {
            InitializeComponent();
        }

        private void CarrierSubUnitsGrid_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var dep = (DependencyObject)e.OriginalSource;

            // The click usually lands on an element inside the cell, so this walks up the visual
            // tree until it finds a DataGridCell or runs out of parents.
            while (dep != null && dep is not DataGridCell)
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            
            if (dep is not DataGridCell cell)
                return;
            
            // Only cells rendered as a TextBlock are copied; any other cell content is ignored.
            if (cell.Content is not TextBlock txt)
                return;
            
            var value = txt.Text;

            Clipboard.SetText(value);
            Console.WriteLine("Copied: " + value);
        }
    }
}
