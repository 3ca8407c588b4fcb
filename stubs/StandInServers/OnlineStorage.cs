// Stand-in for the online services (authentication, system report, storage) of TelroTo: the storage service.
// An upload request answers 201 with the upload's address in Location; a PUT there keeps the file
// (in the received folder's uploads/) and answers the upload result.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

public static class OnlineStorage
{
    private enum FileUploadState { Pending = 0, Processing = 1, Completed = 2, Failed = 3, Cancelled = 4 }

    private record Upload(Guid Id, Guid FileId, string FileName, long? FileSize);

    private static readonly ConcurrentDictionary<Guid, Upload> Uploads = new();

    public static void Map(RouteGroupBuilder api, OnlineState state)
    {
        api.MapPost("api/v5/storage/products/{productId:guid}/file-uploads", async (Guid productId, HttpContext context) =>
        {
            var request = await OnlineState.ReadBody(context.Request) as JsonObject;
            var fileName = Path.GetFileName(request?["FileName"]?.GetValue<string>() ?? "");
            if (fileName.Length == 0)
                return Results.BadRequest("FileName is required.");
            var upload = new Upload(Guid.NewGuid(), Guid.NewGuid(), fileName, request?["FileSize"]?.GetValue<long>());
            Uploads[upload.Id] = upload;
            state.Hold("FileUploadRequest", context.Request, request, upload.Id.ToString());

            var location = $"{context.Request.Scheme}://{context.Request.Host}/api/v5/storage/file-uploads/{upload.Id}";
            context.Response.Headers.Location = location;
            return Results.Json(new { upload.Id, upload.FileId }, OnlineState.Json, statusCode: StatusCodes.Status201Created);
        });

        api.MapPut("api/v5/storage/file-uploads/{id:guid}", async (Guid id, HttpContext context) =>
        {
            if (!Uploads.TryGetValue(id, out var upload))
                return Results.NotFound($"No upload {id}.");

            var folder = Path.Combine(state.ReceivedFolder, "uploads");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, $"{upload.Id}-{upload.FileName}");
            await using (var output = File.Create(file))
                await context.Request.Body.CopyToAsync(output);

            var size = new FileInfo(file).Length;
            var completed = upload.FileSize is null or 0 || upload.FileSize == size;
            return Results.Json(new
            {
                upload.Id,
                upload.FileId,
                upload.FileName,
                State = (int)(completed ? FileUploadState.Completed : FileUploadState.Failed),
            }, OnlineState.Json);
        });
    }
}
