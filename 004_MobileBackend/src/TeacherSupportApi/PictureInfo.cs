/*
 * Represents a picture attached to a chat message and loads its bytes on demand. A picture either
 * wraps bytes already held locally, for an outgoing picture, or a Telegram photo descriptor
 * listing several stored sizes. Local bytes are returned for every size request. Otherwise the
 * full size downloads the last listed size each time, while the thumbnail is chosen once and
 * cached per instance through an async lazy value.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.TeacherSupportApi.TelegramNew;
using JetBrains.Annotations;
using MTProto = Telegram.Net.Core.MTProto;

namespace MobileBackend.TeacherSupportApi
{
    public class PictureInfo
    {
        public enum SizeType
        {
            Full,
            Thumb,
        }

        /// <summary>
        /// Reads the id from the photo descriptor, so it needs photoConstructor to be set.
        /// </summary>
        internal long pictureId => photoConstructor.id;
        internal MTProto.PhotoConstructor photoConstructor;
        internal byte[] originalPictureBytes;
        /// <summary>
        /// Built in the shared constructor so every instance has it; it is keyed by the client
        /// passed to GetAsync.
        /// </summary>
        internal AsyncLazyT1<ITelegramClient, byte[]> thumbnailPictureCache;

        PictureInfo()
        {
            thumbnailPictureCache = new AsyncLazyT1<ITelegramClient, byte[]>(GetThumbnailPictureImpl);
        }

        PictureInfo(byte[] fullPictureBytes)
            : this()
        {
            originalPictureBytes = fullPictureBytes;
        }

        PictureInfo(MTProto.PhotoConstructor photoConstructor)
            : this()
        {
            this.photoConstructor = photoConstructor;
        }

        public static PictureInfo Create(byte[] bytes)
        {
            return new PictureInfo(bytes);
        }

        public static PictureInfo Create(MTProto.MessageMedia messageMedia)
        {
            // Yields null unless the media is a photo whose descriptor lists at least one size, so
            // callers can treat null as no picture.
            var pictureObj = messageMedia.As<MTProto.MessageMediaPhotoConstructor>()?.photo.As<MTProto.PhotoConstructor>();
            if (pictureObj == null || !pictureObj.sizes.Any())
                return null;
            return new PictureInfo(pictureObj);
        }

        /// <summary>
        /// Uses the shared chat client and passes this picture to it, so callers do not need a
        /// client reference.
        /// </summary>
        public async Task<byte[]> GetPictureBytes(SizeType sizeType)
        {
            var client = await ChatClient.GetInstance().ConfigureAwait(false);
            return await client.GetPictureBytes(this, sizeType).ConfigureAwait(false);
        }

        internal async Task<byte[]> GetPictureBytes(ITelegramClient client, SizeType sizeType)
        {
            // Local bytes take priority and are returned for both Full and Thumb.
            if (originalPictureBytes != null)
                return originalPictureBytes;

            if (sizeType == SizeType.Full)
                return await GetFullPictureImpl(client).ConfigureAwait(false);

            AlpDebug.Verify(sizeType == SizeType.Thumb);
            return await thumbnailPictureCache.GetAsync(client).ConfigureAwait(false);
        }

        Task<byte[]> GetFullPictureImpl(ITelegramClient client)
        {
            // photoConstructor.sizes contains multiple images: thumb, medium, original...
            var photoSize = photoConstructor.sizes.LastOrDefault()?.As<MTProto.PhotoSizeConstructor>();

            return LoadPictureImpl(client, photoSize);
        }

        Task<byte[]> GetThumbnailPictureImpl(ITelegramClient client)
        {
            // OfType skips size entries of other constructor kinds that carry no downloadable
            // location.
            var candidateSizes = photoConstructor.sizes.OfType<MTProto.PhotoSizeConstructor>().ToList();
            var thumbnailSize = SelectBestThumbnailSize(candidateSizes);
            if (AlpDebug.VerifyFails(thumbnailSize != null))
                return null;

            return LoadPictureImpl(client, thumbnailSize);
        }

        async Task<byte[]> LoadPictureImpl(ITelegramClient client, [CanBeNull] MTProto.PhotoSizeConstructor photoSize)
        {
            var fileLocation = photoSize?.location.As<MTProto.FileLocationConstructor>();
            if (fileLocation == null)
                return null;

            var file = await client.GetFile(fileLocation, offset: 0, limit: photoSize.size).ConfigureAwait(false);
            return file.bytes;
        }

        static MTProto.PhotoSizeConstructor SelectBestThumbnailSize(
            [NotNull] System.Collections.Generic.List<MTProto.PhotoSizeConstructor> availablePhotoSizes)
        {
            var largeEnoughSize = availablePhotoSizes.FirstOrDefault(s => s.w >= 300 && s.h >= 300);
            if (largeEnoughSize != null)
                return largeEnoughSize;

            return availablePhotoSizes.LastOrDefault();
        }
    }
}
