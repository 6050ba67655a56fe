/*
 * Switches CurrentCulture and CurrentUICulture to de-DE before each marked test and restores the
 * earlier cultures afterwards, so formatting and parsing use decimal commas.
 */
using System;
using System.Globalization;
using System.Reflection;
using Xunit.Sdk;

namespace Geraete.Tests
{
    /// <summary>Die Prüfprogramme laufen auf deutschem Windows: jeder Test läuft mit der Kultur de-DE.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class de_kultur : BeforeAfterTestAttribute
    {
        /// <summary>
        /// Before fills these and After reads them back.
        /// </summary>
        private CultureInfo alt, alt_ui;

        public override void Before(MethodInfo methodUnderTest)
        {
            alt = CultureInfo.CurrentCulture;
            alt_ui = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
        }

        public override void After(MethodInfo methodUnderTest)
        {
            CultureInfo.CurrentCulture = alt;
            CultureInfo.CurrentUICulture = alt_ui;
        }
    }
}
