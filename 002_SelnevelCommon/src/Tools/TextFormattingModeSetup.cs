/*
 * Sets WPF's Display text formatting mode on an element when runtime major version 4 or later is
 * reported and the UI language is not English, French, Italian, German or Spanish. TextOptions is
 * found and invoked through reflection, so the code needs no compile-time reference to that API.
 * If the type or method cannot be found, or anything throws, the element is left unchanged.
 */
using System;
using System.Windows;
using System.Threading;
using System.Reflection;

namespace Selnevel.Common.Tools
{
    public class TextFormattingModeSetup
    {
        public static void SetTextFormattingMode(DependencyObject element)
        {
            try
            {
                // WPF's TextFormattingMode enum defines Display as 1 and Ideal as 0.
                const int TextFormattingModeDisplay = 1;        // 指定のテキスト形式

                // For example, ja-JP gives "ja" and passes the check, while en-US gives "en" and
                // is skipped.
                string cultureName = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();

                if (CLRInfo.GetRuntimeMajorVersion() >= 4 &&    // .NET 4.0 以上
                    !cultureName.Equals("en", StringComparison.CurrentCultureIgnoreCase) &&
                    !cultureName.Equals("fr", StringComparison.CurrentCultureIgnoreCase) &&
                    !cultureName.Equals("it", StringComparison.CurrentCultureIgnoreCase) &&
                    !cultureName.Equals("de", StringComparison.CurrentCultureIgnoreCase) &&
                    !cultureName.Equals("es", StringComparison.CurrentCultureIgnoreCase))       // 英語、フランス語、イタリア語、ドイツ語、スペイン語以外
                {
                    // Type.GetType returns null instead of throwing when the assembly-qualified
                    // name cannot be resolved, which the null check handles.
                    Type t = Type.GetType("System.Windows.Media.TextOptions, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                    if (t != null)
                    {
                        MethodInfo method = t.GetMethod("SetTextFormattingMode");
                        if (method != null)
                        {
                            // SetTextFormattingMode is static, so the target is null; the element
                            // and mode are passed as arguments.
                            method.Invoke(null, new Object[] { element, TextFormattingModeDisplay });
                        }
                    }
                }
            }
            catch
            {
                // ここに到達する状況は不明なので処理を継続させる
            }
        }
    }
}
