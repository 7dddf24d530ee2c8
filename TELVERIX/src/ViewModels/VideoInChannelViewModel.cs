/*
 * Wraps one video together with its seen state. Setting IsSeen to a new value saves it through
 * VideoSeenManager unless UpdateSeenInfoOnNextChange is false, in which case that one change is
 * skipped and the flag is rearmed. If a save fails, the value is reverted without another save and
 * an error toast names the failed direction. Afterwards, the parent channel, if there is one,
 * recomputes its seen percentage.
 */
using Plugin.Settings;
using System;
using System.Threading.Tasks;
using TELVERIX.Common;
using TELVERIX.Domain;
using TELVERIX.Helpers.IOC;
using TELVERIX.MVVM;
using TELVERIX.Services;

namespace TELVERIX.ViewModels
{

    public class VideoInChannelViewModel : BindableBase
    {
        private readonly string _channelId;
        private readonly ChannelViewModel _parentViewModel;
        private bool _isSeen;

        public VideoInChannelViewModel(ChannelViewModel parentViewModel, Video v, bool isSeen, string channelId) 
        {
            _channelId = channelId;
            _parentViewModel = parentViewModel;
            Video = v;
            // UpdateSeenInfoOnNextChange is still false here. A true isSeen therefore takes the
            // else branch and saves nothing, and a false one changes nothing, so construction
            // never triggers a save.
            IsSeen = isSeen;
            UpdateSeenInfoOnNextChange = true;
        }

        internal bool UpdateSeenInfoOnNextChange
        {
            get;
            set;
        }

        public Video Video
        {
            get;
            set;
        }


        public bool IsSeen
        {
            get
            {
                return _isSeen;
            }
            set
            {
                if (SetProperty(ref _isSeen, value))
                {
                    if (UpdateSeenInfoOnNextChange)
                        UpdateSeenInfoAsync(value);
                    else
                        UpdateSeenInfoOnNextChange = true;
                }
            }
        }

        private async Task UpdateSeenInfoAsync(bool value)
        {
            // Started before the save so the loading state lasts at least 1.2 s. For example, a
            // save that takes 0.3 s waits another 0.9 s. The failure path also waits before
            // reverting.
            Task minDelay = Task.Delay(1200);
            try
            {
                IsLoading = true;
                await VideoSeenManager.ChangeVideoSeenInfoAsync(_channelId, Video.Id, value);
                await minDelay;
            }
            catch (Exception e)
            {
                await minDelay;
                ErrorManagementService.RecordExceptionForAnalytic(e, nameof(VideoViewModel), nameof(UpdateSeenInfoAsync));
                // Suppresses the save for the reverting assignment below, which would otherwise
                // send the failed value back in the opposite direction. The failed value is
                // reverted, not the current one, which a later change may already have set; the
                // flag is rearmed even when nothing changed.
                UpdateSeenInfoOnNextChange = false;
                IsSeen = !value;
                UpdateSeenInfoOnNextChange = true;
                // After the revert, true here means the failed attempt was marking the video as
                // not seen.
                if (IsSeen)
                    ServiceLocator.Resolve<IMessageService>().DisplayErrorToastAsync(e, Strings.Video_UpdateSeenInfo_ErrorMarkingAsNotSeen);
                else
                    ServiceLocator.Resolve<IMessageService>().DisplayErrorToastAsync(e, Strings.Video_UpdateSeenInfo_ErrorMarkingAsSeen);
            }
            finally
            {
                IsLoading = false;
            }

            // Runs after both success and failure. View models built without a parent, as
            // HomeViewModel builds them, skip it.
            _parentViewModel?.ComputeEpisodeSeenPercentInfo();
        }
    }
}
