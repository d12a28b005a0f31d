/*
 * Gathers product facts for the setup UI: the raw name, a title without bitness suffixes, a 64-bit
 * flag and, when built from an installer session, the language, logo stream and color.
 */
using EmbeddedUI.Extensions;
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace EmbeddedUI
{
    public class BaseInfo
    {
        public const string DefaultTitle = "Setup";
        public readonly string ProductName;
        public readonly string ProductTitle;
        public readonly bool ProductX64;
        public readonly System.IO.Stream ProductLogo;
        public readonly string ProductColor;
        public readonly int ProductLanguage = 1049;

        private BaseInfo()
        {
        }

        public BaseInfo(string prodName)
        {
            ProductName = prodName;
            // For "Demo x64" the title becomes "Demo"; Replace is case-sensitive, so only
            // lowercase " x86" and " x64" with a leading space are removed.
            ProductTitle = prodName.Replace(" x86", "").Replace(" x64", "");
            // Lowercasing first means "X64" also sets the flag, with or without a space.
            ProductX64 = prodName.ToLower().Contains("x64");
        }

        public BaseInfo(Session session)
            : this(session.SafeProp("ProductName", ""))
        {
            // Runs after the chained constructor, so the name fields are already set.
            ProductLanguage = session.SafeIntProp("ProductLanguage", 1049);
            ProductLogo = session.Database.FetchData("Binary", "ProductLogo");
            ProductColor = session.SafeProp("ProductColor", "");
        }
    }

}
