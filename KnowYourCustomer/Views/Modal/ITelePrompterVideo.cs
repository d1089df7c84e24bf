/*
 * Teleprompter video: start with a file name, stop, and process a text model.
 */
using TALNEVEX.Mobile.Modules;

namespace KnowYourCustomer.Views.Modal
{
    public interface ITelePrompterVideo
    {
        void VideoStart(string file);

        void VideoStop();

        void Process(DocumentUploadTelePrompterVideoModuleTextModel textModel);
    }
}
