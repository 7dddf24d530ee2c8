/*
 * Loads one video's details by the id in the navigation parameter. Init must run before
 * LoadInfoAsync, because a null _param throws inside the try block and ends up on the failure
 * path. On failure Video keeps its previous value.
 */
using System;
using System.Threading.Tasks;
using TELVERIX.DataAccess;
using TELVERIX.Domain;
using TELVERIX.Helpers.IOC;
using TELVERIX.MVVM.NavigationFramework;
using TELVERIX.Services;

namespace TELVERIX.ViewModels
{
    public class VideoViewModel : BaseViewModel
    {
        private bool _isLoadingInfo;
        public bool IsLoadingInfo
        {
            get { return _isLoadingInfo; }
            set { SetProperty(ref _isLoadingInfo, value); }
        }

        private NavigateToVideoParam _param;
        private Video _video;

        public Video Video
        {
            get { return _video; }
            set { SetProperty(ref _video, value); }
        }


        public void Init(NavigateToVideoParam param)
        {
            _param = param;
        }

        public async Task LoadInfoAsync()
        {
            IsLoadingInfo = true;

            try
            {
                Video = await new GetVideoQuery(_param.VideoId).ExecuteAsync();

            }
            catch (Exception e)
            {
                ErrorManagementService.RecordExceptionForAnalytic(e, nameof(VideoViewModel), nameof(LoadInfoAsync));
                // The exception is recorded only for analytics. The toast is given null instead of
                // the exception.
                ServiceLocator.Resolve<IMessageService>().DisplayErrorToastAsync(null);
            }
            finally
            {
                IsLoadingInfo = false;
            }

        }
    }
}
