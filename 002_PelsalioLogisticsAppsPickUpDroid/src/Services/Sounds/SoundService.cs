/*
 * Plays one short sound through a single MediaPlayer kept in a field, replacing the player on each
 * call. The file name only picks a raw resource id, and any error is caught so the call still
 * completes at once.
 */
using Android.App;
using Android.Media;
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;
using System;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(Pelsalio.Logistics.Apps.PickUp.Droid.Services.Sounds.SoundService))]

namespace Pelsalio.Logistics.Apps.PickUp.Droid.Services.Sounds
{
    public class SoundService : ISoundService
    {
        private MediaPlayer _mediaPlayer;

        public Task PlaySound(string fileName)
        {
            try
            {
                // Default resource id, used for any name other than the two checked below; a null
                // name also falls through to it.
                var extension = 2131623937;

                if (fileName == "scan")
                {
                    extension = 2131623938;
                }

                if (fileName == "duplicate")
                {
                    extension = 2131623936;
                }

                // The previous player is reset and released before a new one replaces it on every
                // call, so no native player is left behind.
                if (_mediaPlayer != null)
                {
                    _mediaPlayer.Reset();
                    _mediaPlayer.Release();
                }

                _mediaPlayer = MediaPlayer.Create(Application.Context, extension);
                _mediaPlayer.SetVolume(0.6f, 0.6f);
                _mediaPlayer.Start();
            }
            catch (Exception ex)
            {
                var iew = ex.ToString();
            }

            // Returns immediately; the sound keeps playing after the task completes.
            return Task.CompletedTask;
        }
    }
}
