using System;
using System.Windows;

namespace jClip
{
    public partial class App : Application
    {
    }
}
