/*
 * A type with no members, returned as the upload endpoint's reply body.
 */
namespace ZenviTo.Controllers
{
    class UploadResponse
    {
        public UploadResponse()
        {
        }
    }
}
