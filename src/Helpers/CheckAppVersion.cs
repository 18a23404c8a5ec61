/*
 * Wraps the platform Compare service, fetched through Xamarin DependencyService, to ask whether
 * the installed app is current and to open the store page. Exceptions from either call are
 * swallowed.
 */
using System;
using TOWNSHIP_APP;
using Xamarin.Forms;
using TOWNSHIP_APP.Interface;

namespace TOWNSHIP_APP.Helpers
{
    public static class CheckAppVersion
    {
        /// <summary>
        /// Holds the last result of IsAppUpdated; a failing call leaves the previous value in
        /// place.
        /// </summary>
        public static bool isUpdated;
        public static bool IsAppUpdated()
        {
            try
            {
                isUpdated = DependencyService.Get<Compare>().IsAppUpdated();
                return isUpdated;
            }catch(Exception e)
            {
                e.Message.ToString();
                // Any exception counts as not updated.
                return false;
            }
        }
        public static void OpenPlaystore()
        {
            try
            {
                DependencyService.Get<Compare>().OpenPlaystore();
            }catch(Exception e) { e.Message.ToString(); }
        }
    }
}
