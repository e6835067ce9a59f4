using System;
using System.Windows;

namespace RDMSAdmin
{
    /// <summary>
    /// Resources shared by the admin windows and editors.
    /// </summary>
    public static class AdminGlobal
    {
        public static ResourceDictionary dict = new ResourceDictionary
        {
            Source = new Uri("pack://application:,,,/RDMSAdmin;component/src/Resources/Dictionary.xaml")
        };
    }
}
