/*
 * Reports screen dimensions and shortens strings to fit a width. GetScreenHeight and
 * GetScreenWidth ignore the current orientation. On tablets height is the shorter side and width
 * the longer; on phones it is the reverse, so the pair always describes a landscape tablet or a
 * portrait phone. iOS sizes come from the platform service as returned. Android sizes are raw
 * display pixels divided by the display scale and truncated. GetFormattedString cuts the middle
 * out of a string and inserts an ellipsis when the string would not fit.
 */
using BelroFen.Platform;
using System;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform.Device;

namespace BelroFen.Helpers
{
    public class SizeHelper
    {
        public const int PADDING_ACTIVITY_INDICATOR = 30;

        public static int GetScreenHeight()
        {
            int height;

            var device = Resolver.Resolve<IDevice>();
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    height = Math.Min(DependencyService.Get<IPlatformFeatures>().GetScreenHeight(), DependencyService.Get<IPlatformFeatures>().GetScreenWidth());
                }
                else
                {
                    height = Math.Max(DependencyService.Get<IPlatformFeatures>().GetScreenHeight(), DependencyService.Get<IPlatformFeatures>().GetScreenWidth());
                }
            }
            else
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    // Pixels are divided by the full scale and the result truncated. With 1920
                    // pixels and scale 2.625 this gives 731.
                    height = (int)(Math.Min(device.Display.Height, device.Display.Width) / device.Display.Scale);
                }
                else
                {
                    height = (int)(Math.Max(device.Display.Height, device.Display.Width) / device.Display.Scale);
                }
            }
            return height;
        }

        public static int GetScreenWidth()
        {
            int width;
            var device = Resolver.Resolve<IDevice>();
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    width = Math.Max(DependencyService.Get<IPlatformFeatures>().GetScreenHeight(), DependencyService.Get<IPlatformFeatures>().GetScreenWidth());
                }
                else
                {
                    width = Math.Min(DependencyService.Get<IPlatformFeatures>().GetScreenHeight(), DependencyService.Get<IPlatformFeatures>().GetScreenWidth());
                }
            }
            else
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    width = (int)(Math.Max(device.Display.Height, device.Display.Width) / device.Display.Scale);
                }
                else
                {
                    width = (int)(Math.Min(device.Display.Height, device.Display.Width) / device.Display.Scale);
                }
            }
            return width;
        }

        /// <summary>
        /// Estimates how many characters fit as floor(containerWidth / letterWidth). When fewer
        /// than str.Length fit, it keeps the start and the end around "...". Example: 20
        /// characters, width 100 and letterWidth 10 give 10, less 3 for the dots leaves 7. The head
        /// keeps 4 characters, and the tail starts at index 19 - 3 = 16 and keeps 4, so the result
        /// is 4 + 3 + 4 characters.
        /// </summary>
        public static string GetFormattedString(string str, double letterWidth, double containerWidth)
        {
            string ret = "";
            try
            {
                int cant_letter = Convert.ToInt32(Math.Floor(containerWidth / letterWidth));

                if (cant_letter >= str.Length)
                {
                    ret = str;
                }
                else
                {
                    //saco el espacio del "..."
                    cant_letter -= 3;

                    int cant_letter_inicio;
                    int inicio_final;

                    cant_letter_inicio = cant_letter % 2 == 0 ? cant_letter / 2 : (cant_letter / 2) + 1;
                    inicio_final = (str.Length-1) - (cant_letter / 2);

                    ret = str.Substring(0, cant_letter_inicio);
                    ret += "...";
                    ret += str.Substring(inicio_final, str.Length - inicio_final);
                }

            }
            catch (Exception ex)
            {
                // Any exception falls back to the unmodified input. Examples are a null str, or a
                // zero letterWidth whose infinite quotient makes Convert.ToInt32 throw.
                ret = str;
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }

            return ret;


        }

    }
}
