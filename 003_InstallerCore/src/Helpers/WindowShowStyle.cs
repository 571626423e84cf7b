/*
 * Window show commands with int values equal to the Win32 ShowWindow command constants, so a value
 * can be cast straight to int.
 */
using System;
using System.Security;
using System.Windows;
using System.Xml.Serialization;
using Microsoft.Win32;
using Installer.Core.Helpers.Log;
using Microsoft.Deployment.WindowsInstaller;
using Exception = System.Exception;
using Installer.Core.Helpers.Registry;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.Helpers
{
    public enum WindowShowStyle : int
    {
        Hide = 0,
        ShowNormal = 1,
        ShowMinimized = 2,
        ShowMaximized = 3,
        /// <summary>
        /// Maximize shares 3 with ShowMaximized, so turning 3 back into a name may give either one.
        /// </summary>
        Maximize = 3,
        ShowNormalNoActivate = 4,
        Show = 5,
        Minimize = 6,
        ShowMinNoActivate = 7,
        ShowNoActivate = 8,
        Restore = 9,
        ShowDefault = 10,
        ForceMinimized = 11
    }      
}
