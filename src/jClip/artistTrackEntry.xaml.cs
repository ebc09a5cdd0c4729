/*
 * Dialog window whose OK handler sets DialogResult to true, which also closes it when ShowDialog
 * opened it.
 */
using System;
using System.Windows;

namespace jClip
{
    public partial class artistTrackEntry : Window
    {
        public artistTrackEntry()
        {
            InitializeComponent();
        }

        private void buttonOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
