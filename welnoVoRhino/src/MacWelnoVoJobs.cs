#if DEBUG
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace welnoVo.Rhino
{
    internal static class MacWelnoVoJobs
    {
        private const string WelnoVoApiKey = "YOUR_API_KEY";

        internal static async Task<string> CreateJob(
            string baseUrl,
            string modelId,
            string userId,
            string boardId,
            object payload)
        {
            using var client = new HttpClient
            {
                Timeout = TimeSpan.FromMinutes(5)
            };

            client.DefaultRequestHeaders.Add("X-API-Key", WelnoVoApiKey);

            var requestBody = new
            {
                userId,
                modelId,
                payload,
                boardId
            };

            var json = JsonConvert.SerializeObject(requestBody);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync($"{baseUrl}/jobs", content);
            var text = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"API Error {response.StatusCode}: {text}");
            }

            return text;
        }

        internal static async Task<JObject> GetResult(string baseUrl, string requestId)
        {
            try
            {
                using var client = new HttpClient
                {
                    Timeout = TimeSpan.FromMinutes(5)
                };

                client.DefaultRequestHeaders.Add("X-API-Key", WelnoVoApiKey);

                var url = $"{baseUrl}/jobs/result?requestId={Uri.EscapeDataString(requestId)}";
                var response = await client.GetAsync(url);
                var responseText = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                    return null;

                if (string.IsNullOrWhiteSpace(responseText) || responseText.Trim().ToLower() == "null")
                    return null;

                var trimmed = responseText.Trim();

                if (trimmed.StartsWith("["))
                {
                    var arr = JArray.Parse(responseText);

                    if (arr.Count > 0 && arr[0].Type == JTokenType.String)
                        return new JObject { ["output"] = arr[0].Value<string>() };

                    if (arr.Count > 0)
                        return new JObject { ["output"] = arr[0] };

                    return null;
                }

                if (trimmed.StartsWith("\"") &&
                    trimmed.EndsWith("\"") &&
                    Uri.IsWellFormedUriString(trimmed.Trim('"'), UriKind.Absolute))
                {
                    return new JObject { ["url"] = trimmed.Trim('"') };
                }

                if (Uri.IsWellFormedUriString(trimmed, UriKind.Absolute))
                    return new JObject { ["url"] = trimmed };

                return JObject.Parse(responseText);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[welnoVo] GetResult: {ex}");
                return null;
            }
        }

        internal static async Task<JArray> GetAllJobs(string baseUrl)
        {
            using var client = new HttpClient
            {
                Timeout = TimeSpan.FromMinutes(5)
            };

            var response = await client.GetAsync($"{baseUrl}/admin/jobs");
            var text = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"API Error {response.StatusCode}: {text}");
            }

            return JArray.Parse(text);
        }

        internal static async Task<JObject> GetJobStatus(string baseUrl, string jobId)
        {
            try
            {
                var allJobs = await GetAllJobs(baseUrl);

                // An exact id wins over an earlier job whose id only begins with it.
                JObject prefixMatch = null;

                foreach (JToken job in allJobs)
                {
                    if (job is JObject jobObj)
                    {
                        string jobIdFromList =
                            jobObj["id"]?.ToString() ??
                            jobObj["jobId"]?.ToString();

                        if (jobIdFromList == jobId)
                        {
                            return jobObj;
                        }

                        if (prefixMatch == null && (jobIdFromList?.StartsWith(jobId) ?? false))
                            prefixMatch = jobObj;
                    }
                }

                return prefixMatch;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[welnoVo] GetJobStatus: {ex}");
                return null;
            }
        }

        internal static List<string> ExtractMediaUrls(JObject resultData)
        {
            var urls = new List<string>();

            if (resultData == null)
                return urls;

            JObject root = resultData;

            if (resultData["output"] is JObject output)
                root = output;
            else if (resultData["result"] is JObject result)
                root = result;
            else if (resultData["data"] is JObject data)
                root = data;

            static void AddFromToken(JToken token, List<string> target)
            {
                if (token == null)
                    return;

                if (token.Type == JTokenType.String)
                {
                    target.Add(token.ToString());
                }
                else if (token.Type == JTokenType.Array)
                {
                    foreach (var item in (JArray)token)
                    {
                        if (item != null)
                            target.Add(item.ToString());
                    }
                }
            }

            // A string or list "output" holds URLs; GetResult puts the first of a URL list there.
            AddFromToken(resultData["output"], urls);
            AddFromToken(resultData["imageLinks"], urls);
            AddFromToken(resultData["modelUrl"], urls);
            AddFromToken(resultData["videoUrl"], urls);
            AddFromToken(root["images"], urls);
            AddFromToken(root["image"], urls);
            AddFromToken(root["url"], urls);
            AddFromToken(root["imageUrl"], urls);
            AddFromToken(resultData["imageUrl"], urls);
            AddFromToken(resultData["url"], urls);

            if (root["images"] is JArray imagesArray)
            {
                foreach (var item in imagesArray)
                {
                    if (item is JObject jo && jo["url"] != null)
                        urls.Add(jo["url"].ToString());
                }
            }

            return urls
                .Where(u => !string.IsNullOrEmpty(u) &&
                            Uri.IsWellFormedUriString(u, UriKind.Absolute))
                .Distinct()
                .ToList();
        }

        internal static async Task<string> DownloadMediaFromUrl(string mediaUrl, string galleryPath)
        {
            try
            {
                using var client = new HttpClient
                {
                    Timeout = TimeSpan.FromMinutes(5)
                };

                var response = await client.GetAsync(mediaUrl);
                response.EnsureSuccessStatusCode();

                var bytes = await response.Content.ReadAsByteArrayAsync();
                Directory.CreateDirectory(galleryPath);

                string ext = ".png";

                if (mediaUrl.Contains(".mp4"))
                    ext = ".mp4";
                else if (mediaUrl.Contains(".jpg"))
                    ext = ".jpg";
                else if (Path.GetExtension(new Uri(mediaUrl).AbsolutePath) is { Length: > 0 } urlExt)
                    ext = urlExt;

                string fileName = $"welnovo_{DateTime.Now:yyyyMMdd_HHmmss}{ext}";
                string filePath = Path.Combine(galleryPath, fileName);

                File.WriteAllBytes(filePath, bytes);

                return filePath;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[welnoVo] Download: {ex}");
                return null;
            }
        }

        internal static byte[] CompressReferenceImageIfNeeded(string referenceImagePath, out string mimeType)
        {
            mimeType = "image/png";

            string ext = Path.GetExtension(referenceImagePath).ToLowerInvariant();
            byte[] imageBytes = File.ReadAllBytes(referenceImagePath);

            long fileSize = imageBytes.Length;
            long estimatedBase64Size = (long)(imageBytes.Length * 1.33);
            bool needsCompression = imageBytes.Length > 1048576 || estimatedBase64Size > 2097152;

            if (!needsCompression)
            {
                if (ext == ".jpg" || ext == ".jpeg")
                    mimeType = "image/jpeg";

                return imageBytes;
            }

            using var originalImage = System.Drawing.Image.FromFile(referenceImagePath);

            int maxSize = 1400;
            int newWidth = originalImage.Width;
            int newHeight = originalImage.Height;

            if (newWidth > maxSize || newHeight > maxSize)
            {
                if (newWidth > newHeight)
                {
                    newHeight = (int)(newHeight * ((double)maxSize / newWidth));
                    newWidth = maxSize;
                }
                else
                {
                    newWidth = (int)(newWidth * ((double)maxSize / newHeight));
                    newHeight = maxSize;
                }
            }

            using var resizedImage = new System.Drawing.Bitmap(newWidth, newHeight);

            using (var graphics = System.Drawing.Graphics.FromImage(resizedImage))
            {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(originalImage, 0, 0, newWidth, newHeight);
            }

            using var ms = new MemoryStream();

            var jpegEncoder = System.Drawing.Imaging.ImageCodecInfo
                .GetImageEncoders()
                .First(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);

            var encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
            encoderParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(
                System.Drawing.Imaging.Encoder.Quality,
                70L);

            resizedImage.Save(ms, jpegEncoder, encoderParams);

            imageBytes = ms.ToArray();
            mimeType = "image/jpeg";

            Debug.WriteLine($"[welnoVo] Compressed ref: {fileSize} -> {imageBytes.Length}");

            return imageBytes;
        }

        internal static async Task<string> GenerateImageWithWelnoVo(
   string userId,
   string modelId,
   string prompt,
   string instructions,
   string referenceImagePath,
   Action<string, bool> status)
        {
            if (!File.Exists(referenceImagePath))
                throw new Exception("Reference image not found");

            byte[] imageBytes = CompressReferenceImageIfNeeded(referenceImagePath, out string mimeType);
            string base64Image = Convert.ToBase64String(imageBytes);

            var payload = new
            {
                prompt = prompt,
                instructions = instructions ?? "",
                image_urls = new[] { $"data:{mimeType};base64,{base64Image}" }
            };

            string jobResponse = await CreateJob(
                "http://api.jobs.example/api",
                modelId,
                userId,
                "",
                payload);

            if (string.IsNullOrWhiteSpace(jobResponse) || jobResponse.Trim().ToLower() == "null")
                throw new Exception("No response from welnoVo API");

            var jobData = JObject.Parse(jobResponse);

            string requestId =
                jobData["requestId"]?.ToString() ??
                jobData["jobId"]?.ToString() ??
                jobData["job_id"]?.ToString() ??
                jobData["id"]?.ToString();

            if (string.IsNullOrEmpty(requestId))
                throw new Exception("No requestId in response: " + jobResponse);

            string actualRequestId = requestId;

            int retry = 0;

            while (retry < 120)
            {
                await Task.Delay(1000);
                status?.Invoke($"Polling… ({retry + 1}/120)", true);

                string jobError = null;

                try
                {
                    var jobStatus = await GetJobStatus("http://api.jobs.example/api", requestId);

                    if (jobStatus != null)
                    {
                        var rid = jobStatus["requestId"]?.ToString();

                        if (!string.IsNullOrEmpty(rid))
                            actualRequestId = rid;

                        var st = jobStatus["status"]?.ToString() ?? "";

                        if (st == "ERROR" || st == "FAILED")
                            jobError = jobStatus["error"]?.ToString() ?? "Job failed";
                    }
                }
                catch
                {
                }

                if (jobError != null)
                    throw new Exception(jobError);

                var resultData = await GetResult("http://api.jobs.example/api", actualRequestId);

                if (resultData == null)
                {
                    retry++;
                    continue;
                }

                string stat =
                    resultData["status"]?.ToString()?.ToLowerInvariant() ??
                    resultData["jobStatus"]?.ToString()?.ToLowerInvariant() ??
                    "";

                if (stat == "failed" || stat == "error")
                    throw new Exception($"Job failed: {resultData}");

                var mediaUrls = ExtractMediaUrls(resultData);

                bool completed =
                    stat == "completed" ||
                    stat == "success" ||
                    stat == "done" ||
                    stat == "finished" ||
                    stat == "complete";

                if (mediaUrls.Count > 0)
                {
                    status?.Invoke("Downloading…", true);

                    var folder = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "welnoVo",
                        "nano_banana_gallery");

                    var localPath = await DownloadMediaFromUrl(mediaUrls[0], folder);

                    if (!string.IsNullOrEmpty(localPath) && File.Exists(localPath))
                        return localPath;

                    throw new Exception("Download failed");
                }

                if (completed)
                    throw new Exception($"Job completed without a media URL: {resultData}");

                retry++;
            }

            throw new Exception("Job timeout");
        }
    }
}
#endif
