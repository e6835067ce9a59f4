namespace RDMSSystemEngine
{
    using System.Windows.Controls;

    /// <summary>
    /// The menu extension.
    /// </summary>
    public static class CMenu
    {
        #region Public Methods and Operators

        /// <summary>
        /// The add menu item.
        /// </summary>
        /// <param name="itemName">
        /// The item name.
        /// </param>
        /// <param name="CM">
        /// The cm.
        /// </param>
        /// <param name="method">
        /// The click method to call
        /// </param>
        /// <param name="menuIsEnabled">
        /// The menu is enabled.
        /// </param>
        public static MenuItem AddMenuItem(
            string itemName, 
            ref ContextMenu CM, 
            System.Windows.RoutedEventHandler method = null,
            bool menuIsEnabled = true)
        {
            var item = new MenuItem { Header = itemName };
            item.IsEnabled = menuIsEnabled;
            if (method != null) item.Click += method;
                CM.Items.Add(item);
            return item;
        }

        #endregion
    }
}
