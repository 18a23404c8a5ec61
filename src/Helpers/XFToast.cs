/*
 * Shows short or long toast messages through the platform IMessage service fetched from Xamarin
 * DependencyService. Any exception, such as when no implementation is registered, is swallowed, so
 * callers never see a failure.
 */
using System;
using TOWNSHIP_APP.Interface;
using Xamarin.Forms;

namespace TOWNSHIP_APP.Helpers
{
    public static class XFToast
    {
        public static void ShortMessage(string message)
        {
            try
            {
                DependencyService.Get<IMessage>().ShortAlert(message);
            }catch(Exception)
            {
            }
           
           
        }
        public static void LongMessage(string message)
        {
            try
            {
                DependencyService.Get<IMessage>().LongAlert(message);
            }catch(Exception)
            {
            }
          
        }
    }
}
