// Stand-in for the Xamarin.Plugin.FilePicker package (not served here): only the members Civic calls.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new PickedFilePicker();
    }

    // The phone's file chooser: hands back the file named by CIVIC_PICK_FILE,
    // or null (the user cancelled) when it is unset or empty.
    sealed class PickedFilePicker : IFilePicker
    {
        public Task<FileData> PickFile()
        {
            var path = Environment.GetEnvironmentVariable("CIVIC_PICK_FILE");
            if (string.IsNullOrEmpty(path)) return Task.FromResult<FileData>(null);
            return Task.FromResult(new FileData
            {
                DataArray = File.ReadAllBytes(path),
                FileName = Path.GetFileName(path),
                FilePath = path,
            });
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    public interface IFilePicker
    {
        Task<FileData> PickFile();
    }

    public class FileData
    {
        public byte[] DataArray { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
    }
}
