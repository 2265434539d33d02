/*
 * Shared finder contract that reads and saves the user's path selection.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IFileFinderService
    {
        FileFinderUserPathSelectionResponse GetUserPathSelection();

        DefaultResponse SaveUserPathSelection(FileFinderUserPathSelectionArgs args);
    }
}
