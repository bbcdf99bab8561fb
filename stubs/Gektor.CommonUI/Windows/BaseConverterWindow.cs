// Stand-in for Gektor.CommonUI's BaseConverterWindow (the maker's library, which can't be had): a plain window.
using System.Windows;

namespace Gektor.CommonUI.Windows
{
    public class BaseConverterWindow : Window
    {
    }
}
