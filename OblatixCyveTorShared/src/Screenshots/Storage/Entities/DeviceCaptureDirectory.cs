namespace Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;

/// <summary>
/// The folder a user's device keeps its screenshots in ({screenshots folder}/{userId}/{storageId}).
/// </summary>
public record DeviceCaptureDirectory(int UserId, string StorageId, string Folder);
