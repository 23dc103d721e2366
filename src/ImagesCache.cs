/*
 * Resolves image keys to frozen WPF bitmaps, backed by a per-key async memo and a PNG file cache
 * on disk. ImageKey identifies an image by id, size and category and maps it to a file path.
 * Initialize must run first: it supplies the server, the logger and the cache root, and creates
 * one folder for each category and size pair. On a memo miss the loader reads the local file if it
 * is at most five days old, and otherwise downloads the image and rewrites the file. A one-byte
 * file marks an image the server reported as not found. SaveImage writes supplied bytes and
 * completes the memo entry directly.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using Jaldenex;

class ImageKey
{
    private readonly Guid _id;
    private readonly ImageSize _size;
    private readonly ImageCategory _category;
    private string _uri;

    public Guid ID { get { return _id; } }
    public ImageSize Size { get { return _size; } }
    public ImageCategory Category { get { return _category; } }
    public string Url { get { return _uri; } set { _uri = value; } }

    public ImageKey(ImageCategory category, ImageSize size, Guid id)
    {
        _id = id;
        _size = size;
        _category = category;
        _uri = null;
    }

    public string BuildFilePath(string localCachePath)
    {
        // For example, this gives <root>\<Category>\<Size>\<id short string>.png, using the same
        // enum names as the folders that Initialize creates.
        return Path.Combine(localCachePath, Category.ToString(), Size.ToString(), ID.ToShortString() + ".png");
    }

    /// <summary>
    /// Identity is ID, size and category; Url is ignored, matching GetHashCode.
    /// </summary>
    public bool IsSameImage(ImageKey other)
    {
        return _id.Equals(other._id) && _size == other._size && _category == other._category;
    }

    public override bool Equals(object obj)
    {
        var other = obj as ImageKey;
        return other != null && IsSameImage(other);
    }

    public override int GetHashCode()
    {
        // unchecked lets the multiply wrap on overflow instead of throwing.
        unchecked
        {
            int hashCode = _id.GetHashCode();
            hashCode = (hashCode * 397) ^ (int)_size;
            hashCode = (hashCode * 397) ^ (int)_category;
            return hashCode;
        }
    }
}

class ImageLoader
{
    private readonly AsyncMemo<ImageKey, BitmapImage> _imagesCache = new AsyncMemo<ImageKey, BitmapImage>();
    private string _localCachePath;
    private Logger _errors;
    private ServerApi _server;

    public void Initialize(ServerApi server, Logger errors, string localCachePath)
    {
        _server = server;
        _errors = errors;
        _localCachePath = localCachePath;

        // Creates a folder for every defined category and size, so that BuildFilePath targets an
        // existing directory for any defined enum values.
        foreach (var category in Enum.GetNames(typeof(ImageCategory)))
        {
            foreach (var size in Enum.GetNames(typeof(ImageSize)))
            {
                Try.CreateDirectoryIfNotExists(Path.Combine(_localCachePath, category, size));
            }
        }
    }

    public Task<BitmapImage> GetImageAsync(ImageKey imageData)
    {
        // Url is refreshed before the cache lookup, but it takes no part in equality, so the
        // key still matches an earlier entry.
        imageData.Url = _server.GetImageUrl(imageData);
        return _imagesCache.GetOrCreateAsync(imageData, LoadImage);
    }

    public void SaveImage(ImageKey imageData, byte[] imageSourceData)
    {
        // Refreshes Url in the same way as GetImageAsync, so the key that is stored matches later
        // lookups.
        imageData.Url = _server.GetImageUrl(imageData);
        try
        {
            var localPath = imageData.BuildFilePath(_localCachePath);
            SaveLocalCopy(localPath, imageSourceData);

            var bitmapImage = TryDecodingImage(imageSourceData);
            // A failed decode leaves the memo untouched, but the bytes have already been written
            // to disk.
            if (bitmapImage != null)
            {
                _imagesCache.CompleteWith(imageData, bitmapImage);
            }
        }
        catch (Exception ex)
        {
            _errors.Log(ex, LogLevel.Extended);
        }
    }

    private Task<BitmapImage> LoadImage(ImageKey imageData)
    {
        // Task.Run moves the file work, the network work and the decoding off the caller's thread.
        return Task.Run(() => GetBitmapImageAsync(imageData));
    }

    private async Task<BitmapImage> GetBitmapImageAsync(ImageKey imageData)
    {
        try
        {
            var imageSourceData = await GetImageSourceData(imageData).ConfigureAwait(false);
            // Every failure turns into a null bitmap instead of a faulted task.
            return imageSourceData == null ? null : TryDecodingImage(imageSourceData);
        }
        catch
        {
            return null;
        }
    }

    private async Task<byte[]> GetImageSourceData(ImageKey imageData)
    {
        var localPath = imageData.BuildFilePath(_localCachePath);
        try
        {
            var fileInfo = new FileInfo(localPath);
            // The file is reused only if it is non-empty and its last write is no older than five
            // days. For example, a file written six days ago gives TotalDays 6, which is more than
            // 5, so the image is downloaded again; an empty file is also downloaded again.
            if (fileInfo.Exists && fileInfo.Length > 0 && (DateTime.Now - fileInfo.LastWriteTime).TotalDays <= 5)
            {
                // A one-byte file is the not-found marker written below, so the method returns
                // null without any network call.
                if (fileInfo.Length == 1)
                {
                    return null;
                }
                return await GetLocalCopy(localPath).ConfigureAwait(false);
            }
            // Url holds the server URL set in GetImageAsync.
            using var client = new WebClientEx(10);
            var image = await client.DownloadDataTaskAsync(imageData.Url).ConfigureAwait(false);
            // SaveLocalCopy is not awaited, so the bytes are returned while the write may still be
            // running.
            SaveLocalCopy(localPath, image);
            return image;
        }
        catch (System.Net.WebException webEx)
        {
            var httpWebResponse = webEx.Response as System.Net.HttpWebResponse;
            if (httpWebResponse != null && httpWebResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // Only a 404 writes the marker. Other web errors return null and are retried on
                // the next miss.
                SaveLocalCopy(localPath, new byte[1]);
            }
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// Callers cannot await this method or see its errors, because every exception is swallowed.
    /// FileMode.Create truncates any existing file, and FileShare.ReadWrite lets concurrent readers
    /// open the file.
    /// </summary>
    private async void SaveLocalCopy(string localCachePath, byte[] downloadImage)
    {
        try
        {
            using (var fileStream = new FileStream(localCachePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                await fileStream.WriteAsync(downloadImage, 0, downloadImage.Length).ConfigureAwait(false);
                await fileStream.FlushAsync().ConfigureAwait(false);
            }
        }
        catch {  }
    }

    private async Task<byte[]> GetLocalCopy(string localCachePath)
    {
        try
        {
            using (var fileStream = new FileStream(localCachePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var imageData = new byte[fileStream.Length];
                await fileStream.ReadAsync(imageData, 0, imageData.Length).ConfigureAwait(false);
                return imageData;
            }
        }
        catch { }
        return null;
    }

    private BitmapImage TryDecodingImage(byte[] data)
    {
        try
        {
            using (var memoryStream = new MemoryStream(data, false))
            {
                var imageSource = new BitmapImage();
                imageSource.BeginInit();
                // OnLoad decodes everything during EndInit, so the memory stream can be disposed
                // right after. Freeze then lets a bitmap made on a worker thread be used on the UI
                // thread.
                imageSource.CacheOption = BitmapCacheOption.OnLoad;
                imageSource.StreamSource = memoryStream;
                imageSource.EndInit();
                imageSource.Freeze();
                return imageSource;
            }
        }
        catch (Exception exc)
        {
            // A decode failure is logged and returns null, and callers treat that as no image.
            _errors.Log(exc, LogLevel.Extended);
            return null;
        }
    }
}
