/*
 * Declares four shared routed commands, Load, Cancel, Delete and Add, for command bindings to
 * handle.
 */
using System.Windows.Input;

namespace OTLoV
{
    public static class CustomCommands
    {
        public static RoutedCommand Load = new RoutedCommand();
        public static RoutedCommand Cancel = new RoutedCommand();
        public static RoutedCommand Delete = new RoutedCommand();
        public static RoutedCommand Add = new RoutedCommand();
    }
}
