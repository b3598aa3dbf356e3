/*
 * Declares the three theme choices: Light, Auto and Dark.
 */
using System.Windows;
using Microsoft.Win32;
using System.Xml.Serialization;
using SyviZa.Controls;
using SyviZa.Interfaces;

namespace SyviZa.Tools
{
    public enum ThemeMode { Light, Auto, Dark }
}
