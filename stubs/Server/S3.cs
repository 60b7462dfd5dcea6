/*
 * Keeps uploaded objects as plain files and serves them back with an MD5 ETag, so the app's S3
 * client can store and fetch photos without a network service.
 */
using System.Security.Cryptography;
using System.Text;

namespace Server;

// Amazon S3 stand-in: PUT, GET and HEAD /{bucket}/{key}, the bytes kept as files under
// <data>/s3/<bucket>/<key>. Path-style only, no authentication. The AWS SDK sends PUT bodies
// "aws-chunked" (signed chunks, maybe trailing checksums); they are decoded before storing.
public static class S3
{
    public static void Map(WebApplication App, string Folder)
    {
        App.MapMethods("/{bucket}/{**key}", new[] { "PUT" }, async (HttpContext C, string bucket, string key) =>
        {
            string File0 = FilePath(Folder, bucket, key);
            if (File0 == null) return Results.BadRequest();
            var Ms = new MemoryStream();
            await C.Request.Body.CopyToAsync(Ms);
            byte[] Data = Ms.ToArray();
            if (C.Request.Headers.ContentEncoding.ToString().Contains("aws-chunked")
                || C.Request.Headers["x-amz-content-sha256"].ToString().StartsWith("STREAMING-"))
                Data = Dechunk(Data);
            Directory.CreateDirectory(Path.GetDirectoryName(File0));
            await File.WriteAllBytesAsync(File0, Data);
            C.Response.Headers.ETag = ETag(Data);
            return Results.Ok();
        });

        App.MapMethods("/{bucket}/{**key}", new[] { "GET", "HEAD" }, async (HttpContext C, string bucket, string key) =>
        {
            string File0 = FilePath(Folder, bucket, key);
            if (File0 == null || !File.Exists(File0))
                return C.Request.Method == "HEAD" ? Results.NotFound()
                    : Results.Content("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>NoSuchKey</Code><Message>The specified key does not exist.</Message><Key>" + System.Net.WebUtility.HtmlEncode(key) + "</Key></Error>", "application/xml", null, 404);
            byte[] Data = await File.ReadAllBytesAsync(File0);
            C.Response.Headers.ETag = ETag(Data);
            if (C.Request.Method == "HEAD")
            {
                C.Response.ContentType = ContentType(key);
                C.Response.ContentLength = Data.Length;
                return Results.Empty;
            }
            return Results.Bytes(Data, ContentType(key));
        });
    }

    static string FilePath(string Folder, string Bucket, string Key) =>
        string.IsNullOrEmpty(Key) || Key.Contains("..") || Bucket.Contains("..") ? null : Path.Combine(Folder, Bucket, Key);

    static string ETag(byte[] Data) => "\"" + Convert.ToHexStringLower(MD5.HashData(Data)) + "\"";

    /// <summary>
    /// The content type is guessed from the key's extension in this stub, unlike S3, which returns
    /// the type sent with the upload.
    /// </summary>
    static string ContentType(string Key) => Path.GetExtension(Key).ToLowerInvariant() switch
    {
        ".jpg" or ".jpeg" => "image/jpeg",
        ".png" => "image/png",
        ".gif" => "image/gif",
        _ => "application/octet-stream"
    };

    // aws-chunked: "hex-size[;chunk-signature=...]\r\n" data "\r\n" ... a 0-size chunk, then
    // optional trailer lines (checksums, trailer signature).
    public static byte[] Dechunk(byte[] B)
    {
        var Out = new MemoryStream();
        int i = 0;
        while (i < B.Length)
        {
            int e = i;
            while (e + 1 < B.Length && !(B[e] == '\r' && B[e + 1] == '\n')) e++;
            if (e + 1 >= B.Length) break;
            int Size = Convert.ToInt32(Encoding.ASCII.GetString(B, i, e - i).Split(';')[0].Trim(), 16);
            i = e + 2;
            if (Size == 0) break;
            Out.Write(B, i, Math.Min(Size, B.Length - i));
            i += Size + 2;
        }
        return Out.ToArray();
    }
}
