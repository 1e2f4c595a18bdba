/*
 * Captures Rhino viewports to PNG files, records the camera of each capture keyed by its file
 * path, places a captured image back into the model as a picture frame, and exports geometry to an
 * OBJ file reshaped for a Y-up canvas. Capturing the active viewport adds a CameraState to the
 * in-memory dictionary and at once rewrites camera_states.json from the whole dictionary.
 * LoadCameraStates reads that file back into the same dictionary. RestoreCameraState and
 * CreatePictureFrameInViewport look entries up by the image path, so the path must match the
 * captured one exactly. The OBJ export writes through RhinoCommon, then rewrites the file twice:
 * first swapping axes to Y-up, then centring the vertices on their bounding box.
 */
using Newtonsoft.Json;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace welnoVo.Rhino
{
    /// <summary>
    /// Image capture/gallery helpers: viewport PNG export, picture frame placement,
    /// OBJ export, and camera state persistence.
    /// </summary>
    internal sealed class MacWelnoVoRhinoImages
    {
        /// <summary>
        /// Keyed by the full PNG path that capture returns; a later capture or load with the same
        /// key replaces the entry, and lookups use the default case-sensitive string comparer.
        /// </summary>
        private readonly Dictionary<string, CameraState> _imageCameraStates = new Dictionary<string, CameraState>();

        /// <summary>
        /// Camera metadata stored per captured image so it can be restored later.
        /// </summary>
        internal sealed class CameraState
        {
            public Point3d Location { get; set; }
            public Point3d Target { get; set; }
            /// <summary>
            /// Direction is read only for picture-frame placement; RestoreCameraState sets the
            /// camera from Target and Location, so the direction there follows from those two
            /// points.
            /// </summary>
            public Vector3d Direction { get; set; }
            public Vector3d Up { get; set; }
            /// <summary>
            /// Applied on restore only when IsPerspective is true; parallel views keep whatever
            /// lens length the viewport already has.
            /// </summary>
            public double LensLength { get; set; }
            public bool IsPerspective { get; set; }
            /// <summary>
            /// On restore, the first view whose main viewport has exactly this name
            /// (case-sensitive) is used; if none matches, the active view is used.
            /// </summary>
            public string ViewportName { get; set; }
        }

        /// <summary>
        /// Entry of the viewport list (name and kind: named, open or standard).
        /// </summary>
        internal sealed class ViewportEntry
        {
            public string name { get; set; }
            /// <summary>
            /// Holds "named", "open" or "standard", as set by BuildViewportList.
            /// </summary>
            public string type { get; set; }
        }

        private const string GalleryFolder = "nano_banana_gallery";

        /// <summary>
        /// Exposes the same dictionary object, not a copy, so it reflects later captures and loads.
        /// </summary>
        internal IReadOnlyDictionary<string, CameraState> CameraStates => _imageCameraStates;

        /// <summary>
        /// Resolves to LocalApplicationData/welnoVo/&lt;GalleryFolder&gt;; nothing is created here,
        /// and SaveCameraStates creates the folder before it writes.
        /// </summary>
        internal string GetGalleryPath()
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            return Path.Combine(localAppData, "welnoVo", GalleryFolder);
        }

        /// <summary>
        /// Persists camera states to camera_states.json inside the gallery folder.
        /// </summary>
        internal void SaveCameraStates()
        {
            try
            {
                string galleryPath = GetGalleryPath();
                // CreateDirectory does nothing when the folder already exists, so the first save
                // on a new machine also works.
                Directory.CreateDirectory(galleryPath);
                string statesFile = Path.Combine(galleryPath, "camera_states.json");

                // Each state is flattened into plain scalar fields, one per vector component;
                // LoadCameraStates reads back exactly these key names, so renaming a key here
                // breaks loading of files written later.
                var statesToSave = new Dictionary<string, Dictionary<string, object>>();
                foreach (var kvp in _imageCameraStates)
                {
                    CameraState state = kvp.Value;
                    statesToSave[kvp.Key] = new Dictionary<string, object>
                    {
                        ["LocationX"] = state.Location.X,
                        ["LocationY"] = state.Location.Y,
                        ["LocationZ"] = state.Location.Z,
                        ["TargetX"] = state.Target.X,
                        ["TargetY"] = state.Target.Y,
                        ["TargetZ"] = state.Target.Z,
                        ["DirectionX"] = state.Direction.X,
                        ["DirectionY"] = state.Direction.Y,
                        ["DirectionZ"] = state.Direction.Z,
                        ["UpX"] = state.Up.X,
                        ["UpY"] = state.Up.Y,
                        ["UpZ"] = state.Up.Z,
                        ["LensLength"] = state.LensLength,
                        ["IsPerspective"] = state.IsPerspective,
                        ["ViewportName"] = state.ViewportName
                    };
                }

                string json = JsonConvert.SerializeObject(statesToSave, Formatting.Indented);
                // The file is rewritten whole on each save, so it always mirrors the full
                // dictionary rather than just the newest capture.
                File.WriteAllText(statesFile, json);
            }
            catch (Exception ex)
            {
                // Failures are only logged: the in-memory states stay as they are and the caller
                // gets no signal.
                Debug.WriteLine($"[welnoVo] Save camera states: {ex}");
            }
        }

        /// <summary>
        /// Reads camera states from camera_states.json (absent file leaves the states unchanged).
        /// </summary>
        internal void LoadCameraStates()
        {
            try
            {
                string galleryPath = GetGalleryPath();
                string statesFile = Path.Combine(galleryPath, "camera_states.json");

                // Returning before the Clear below keeps any states already in memory when there
                // is no file.
                if (!File.Exists(statesFile))
                {
                    return;
                }

                string json = File.ReadAllText(statesFile);
                // Json.NET fills the object values with its own number, boolean and string types;
                // the Convert calls below turn numbers back into double whether they were read as
                // a double or as an integer-valued long.
                Dictionary<string, Dictionary<string, object>> statesToLoad = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(json);
                if (statesToLoad == null)
                {
                    return;
                }

                // This runs only after the JSON parsed, so a malformed file leaves the old states
                // untouched; from here on, the file's entries replace every in-memory one.
                _imageCameraStates.Clear();
                foreach (KeyValuePair<string, Dictionary<string, object>> kvp in statesToLoad)
                {
                    Dictionary<string, object> stateData = kvp.Value;
                    // A missing key throws KeyNotFoundException, which ends the loop in the catch
                    // below: entries added before it remain and later ones are not loaded.
                    var state = new CameraState
                    {
                        Location = new Point3d(Convert.ToDouble(stateData["LocationX"]), Convert.ToDouble(stateData["LocationY"]), Convert.ToDouble(stateData["LocationZ"])),
                        Target = new Point3d(Convert.ToDouble(stateData["TargetX"]), Convert.ToDouble(stateData["TargetY"]), Convert.ToDouble(stateData["TargetZ"])),
                        Direction = new Vector3d(Convert.ToDouble(stateData["DirectionX"]), Convert.ToDouble(stateData["DirectionY"]), Convert.ToDouble(stateData["DirectionZ"])),
                        Up = new Vector3d(Convert.ToDouble(stateData["UpX"]), Convert.ToDouble(stateData["UpY"]), Convert.ToDouble(stateData["UpZ"])),
                        LensLength = Convert.ToDouble(stateData["LensLength"]),
                        IsPerspective = Convert.ToBoolean(stateData["IsPerspective"]),
                        ViewportName = stateData["ViewportName"].ToString()
                    };
                    _imageCameraStates[kvp.Key] = state;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[welnoVo] Load camera states: {ex}");
            }
        }

        /// <summary>
        /// Maps render quality index to output dimensions (720p / 1080p default / 1440p).
        /// </summary>
        internal static (int width, int height) GetCaptureDimensions(int quality)
        {
            // Only 0 and 2 are special: 1, negatives and any out-of-range value fall to the
            // default, so quality 5 gives 1920x1080.
            switch (quality)
            {
                case 0: return (1280, 720);
                case 2: return (2560, 1440);
                default: return (1920, 1080);
            }
        }

        /// <summary>
        /// Named Rhino views first, then open viewports, then standard projections.
        /// </summary>
        internal List<ViewportEntry> BuildViewportList()
        {
            // Returned even when the document is missing or an exception stops the loops part-way,
            // so callers get an empty or partial list, never null.
            var viewportEntries = new List<ViewportEntry>();
            try
            {
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                if (doc == null)
                {
                    return viewportEntries;
                }
                // Case-insensitive, so a named view called "top" hides both an open viewport "Top"
                // and the standard entry "Top". Named views themselves are added without this
                // check, so two named views that differ only in case both appear.
                var seenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (ViewInfo namedView in doc.NamedViews)
                {
                    if (string.IsNullOrWhiteSpace(namedView.Name))
                    {
                        continue;
                    }
                    viewportEntries.Add(new ViewportEntry { name = namedView.Name, type = "named" });
                    seenNames.Add(namedView.Name);
                }
                foreach (RhinoView rv in doc.Views)
                {
                    // A view without an active viewport gives null, which the check below skips.
                    string vn = rv.ActiveViewport?.Name;
                    if (string.IsNullOrWhiteSpace(vn) || seenNames.Contains(vn))
                    {
                        continue;
                    }
                    viewportEntries.Add(new ViewportEntry { name = vn, type = "open" });
                    seenNames.Add(vn);
                }
                // These entries are only names; CaptureNamedViewport turns them into projections
                // through ApplyStandardViewProjection.
                string[] standardViews = { "Top", "Front", "Back", "Right", "Left", "Perspective" };
                foreach (string sv in standardViews)
                {
                    if (!seenNames.Contains(sv))
                    {
                        viewportEntries.Add(new ViewportEntry { name = sv, type = "standard" });
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[welnoVo] BuildViewportList: {ex}");
            }
            return viewportEntries;
        }

        /// <summary>
        /// Restores a named view or applies a standard projection to the active viewport, captures, and saves PNG.
        /// </summary>
        internal string CaptureNamedViewport(RhinoDoc doc, string viewportName, string outputDir, int width, int height)
        {
            // Returns the saved PNG path, or null on bad input, no active view or a failed
            // capture. The active view's camera is changed to the requested view and stays changed
            // after the capture.
            if (doc == null || string.IsNullOrWhiteSpace(viewportName))
            {
                return null;
            }
            bool isNamedView = false;
            // Matching is case-insensitive, as in BuildViewportList. Any name that is not a named
            // view, including an open viewport's name, goes to ApplyStandardViewProjection, which
            // changes nothing for names outside the six standard ones, so an open-viewport name
            // captures the active view with its current camera.
            for (int i = 0; i < doc.NamedViews.Count; i++)
            {
                if (string.Equals(doc.NamedViews[i].Name, viewportName, StringComparison.OrdinalIgnoreCase))
                {
                    isNamedView = true;
                    break;
                }
            }
            RhinoView activeView = doc.Views.ActiveView;
            if (activeView == null)
            {
                return null;
            }
            if (isNamedView)
            {
                for (int nv = 0; nv < doc.NamedViews.Count; nv++)
                {
                    if (string.Equals(doc.NamedViews[nv].Name, viewportName, StringComparison.OrdinalIgnoreCase))
                    {
                        // The named view is written into the active view's viewport; the loop
                        // stops at the first case-insensitive match.
                        doc.NamedViews.Restore(nv, activeView.ActiveViewport, true);
                        break;
                    }
                }
            }
            else
            {
                ApplyStandardViewProjection(activeView.ActiveViewport, viewportName);
            }
            // Redraws the views so the changed camera is on screen before capturing.
            doc.Views.Redraw();
            Bitmap bmp = null;
            try
            {
                var viewCapture = new ViewCapture
                {
                    Width = width,
                    Height = height,
                    ScaleScreenItems = false,
                    DrawAxes = false,
                    DrawGrid = false,
                    DrawGridAxes = false,
                    TransparentBackground = false
                };
                // If ViewCapture returns null, the view's own capture at the same size is tried;
                // an exception from either goes to the catch, which returns null.
                bmp = viewCapture.CaptureToBitmap(activeView)
                    ?? activeView.CaptureToBitmap(new Size(width, height));
                if (bmp == null)
                {
                    return null;
                }
                // Splitting on invalid file-name characters and joining with underscores replaces
                // each such character; for example "Plan/A" becomes "Plan_A".
                string safeName = string.Join("_", viewportName.Split(Path.GetInvalidFileNameChars()));
                // The timestamp has one-second resolution. outputDir must already exist, since
                // nothing here creates it.
                string outputPath = Path.Combine(outputDir, $"{safeName}_{DateTime.Now:yyyyMMdd_HHmmss}.png");
                bmp.Save(outputPath, System.Drawing.Imaging.ImageFormat.Png);
                return outputPath;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[welnoVo] CaptureNamedViewport '{viewportName}': {ex}");
                return null;
            }
            finally
            {
                // Runs on every path, including after a successful save, because the bitmap is
                // needed only to write the file.
                bmp?.Dispose();
            }
        }

        /// <summary>
        /// Applies a standard viewport projection (Top, Front, Back, Right, Left, Perspective) to a viewport.
        /// Does nothing for unrecognized names.
        /// </summary>
        internal static void ApplyStandardViewProjection(RhinoViewport viewport, string viewName)
        {
            if (viewport == null || string.IsNullOrWhiteSpace(viewName))
            {
                return;
            }
            try
            {
                // Lower-casing makes the match case-insensitive; the caller's text, with its
                // casing, is passed on as the viewport's name, and the true argument also updates
                // the construction plane.
                switch (viewName.ToLowerInvariant())
                {
                    case "top":
                        viewport.SetProjection(DefinedViewportProjection.Top, viewName, true);
                        break;
                    case "front":
                        viewport.SetProjection(DefinedViewportProjection.Front, viewName, true);
                        break;
                    case "back":
                        viewport.SetProjection(DefinedViewportProjection.Back, viewName, true);
                        break;
                    case "right":
                        viewport.SetProjection(DefinedViewportProjection.Right, viewName, true);
                        break;
                    case "left":
                        viewport.SetProjection(DefinedViewportProjection.Left, viewName, true);
                        break;
                    case "perspective":
                        viewport.SetProjection(DefinedViewportProjection.Perspective, viewName, true);
                        break;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[welnoVo] ApplyStandardViewProjection '{viewName}': {ex}");
            }
        }

        /// <summary>
        /// Captures the active Rhino viewport at 2560x1440 (falling back to CaptureToBitmap), saves PNG, and registers camera for this path.
        /// </summary>
        internal string CaptureViewportToPng(Action<string, bool> status)
        {
            // Uses a fixed 2560x1440 size rather than GetCaptureDimensions. status receives each
            // message with false for a failure and true otherwise, and may be null.
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            if (doc == null)
            {
                status?.Invoke("No active Rhino document", false);

                return null;
            }

            RhinoView view = doc.Views?.ActiveView;

            if (view == null)
            {
                status?.Invoke("No active viewport", false);

                return null;
            }

            RhinoViewport viewport = view.ActiveViewport;

            status?.Invoke("Capturing viewport...", true);

            // PNGs go to LocalApplicationData/welnoVo/captures, a folder separate from
            // GetGalleryPath; only camera_states.json is written to the gallery folder.
            string tempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "welnoVo", "captures");

            Directory.CreateDirectory(tempDir);

            Bitmap bitmap = null;

            try
            {
                var viewCapture = new ViewCapture
                {
                    Width = 2560,
                    Height = 1440,
                    ScaleScreenItems = false,
                    DrawAxes = false,
                    DrawGrid = false,
                    DrawGridAxes = false,
                    TransparentBackground = false
                };

                // If ViewCapture returns null, the view's own capture is tried at the same size.
                bitmap = viewCapture.CaptureToBitmap(view) ?? view.CaptureToBitmap(new Size(2560, 1440));
            }

            catch
            {
                try
                {
                    // An exception gets one more attempt with the view's own capture; if that also
                    // throws, bitmap stays null and the check below reports the failure.
                    bitmap = view.CaptureToBitmap(new Size(2560, 1440));
                }

                catch
                {
                }
            }

            if (bitmap == null)

            {
                status?.Invoke("Failed to capture viewport", false);

                return null;
            }

            string pngPath = Path.Combine(tempDir, $"viewport_{DateTime.Now:yyyyMMdd_HHmmss}.png");

            // This save is outside any try, so an I/O error here propagates to the caller.
            bitmap.Save(pngPath, ImageFormat.Png);

            bitmap.Dispose();

            // The camera is read from the same viewport right after the capture, so it describes
            // the image just saved.
            var cameraState = new CameraState
            {
                Location = viewport.CameraLocation,
                Target = viewport.CameraTarget,
                Direction = viewport.CameraDirection,
                Up = viewport.CameraUp,
                LensLength = viewport.Camera35mmLensLength,
                IsPerspective = viewport.IsPerspectiveProjection,
                ViewportName = viewport.Name
            };

            // Keyed by the exact returned path, which is what RestoreCameraState and
            // CreatePictureFrameInViewport look up later.
            _imageCameraStates[pngPath] = cameraState;

            // Saved at once so this camera is on disk and LoadCameraStates can read it back, even
            // if nothing else saves.
            SaveCameraStates();

            status?.Invoke("✓ Captured: " + Path.GetFileName(pngPath), true);

            // Echoed to the Rhino command line as well as to the status callback.
            RhinoApp.WriteLine("[welnoVo] ✓ Viewport captured");

            return pngPath;
        }

        /// <summary>
        /// Resizes the PNG to maxWidth (default 1600) for web transfer; returns original bytes on failure.
        /// </summary>
        internal static byte[] ResizePngForWeb(string pngPath, int maxWidth = 1600)
        {
            // Limits only the width; height is scaled by the same factor, so the aspect ratio is
            // kept.
            try
            {

                using (Image original = Image.FromFile(pngPath))
                {

                    // Images already at or under the limit are still re-encoded through Image.Save
                    // rather than read from disk, so the output is always PNG bytes produced by
                    // System.Drawing.
                    if (original.Width <= maxWidth)
                    {

                        using (MemoryStream noResizeMs = new MemoryStream())
                        {

                            original.Save(noResizeMs, ImageFormat.Png);

                            return noResizeMs.ToArray();
                        }
                    }

                    int newWidth = maxWidth;

                    // For example, 2560x1440 with maxWidth 1600 gives a factor of 0.625 and a
                    // height of 900.
                    int newHeight = (int)Math.Round(original.Height * ((double)maxWidth / original.Width));

                    using (Bitmap resized = new Bitmap(newWidth, newHeight))
                    {

                        using (Graphics g = Graphics.FromImage(resized))
                        {

                            // Scales the whole source into the new size using the Graphics
                            // object's default interpolation settings.
                            g.DrawImage(original, 0, 0, newWidth, newHeight);

                            using (MemoryStream ms = new MemoryStream())
                            {

                                resized.Save(ms, ImageFormat.Png);

                                return ms.ToArray();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[welnoVo] ResizePngForWeb: {ex}");

                // The fallback returns the file's bytes unchanged; if the file can't be read
                // either, an empty array is returned, never null.
                try
                {
                    return File.ReadAllBytes(pngPath);
                }
                catch
                {
                    return Array.Empty<byte>();
                }
            }
        }

        /// <summary>
        /// Sets the viewport camera to the stored location/target/lens/up for the given file path.
        /// No-op if no state is registered.
        /// </summary>
        internal void RestoreCameraState(string imagePath)
        {
            try
            {
                // The lookup is exact and case-sensitive on the path string, so a differently
                // cased or relative path finds nothing and the method does nothing.
                if (!_imageCameraStates.TryGetValue(imagePath, out CameraState state))
                {
                    return;
                }
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                if (doc?.Views == null)
                {
                    return;
                }
                RhinoView targetView = null;
                foreach (RhinoView view in doc.Views)
                {
                    // Exact, case-sensitive name comparison, unlike the case-insensitive matching
                    // in BuildViewportList.
                    if (view?.MainViewport != null && view.MainViewport.Name == state.ViewportName)
                    {
                        targetView = view;
                        break;
                    }
                }
                if (targetView == null)
                {
                    targetView = doc.Views.ActiveView;
                }
                if (targetView == null)
                {
                    return;
                }
                // The camera is set on the view's active viewport, while the search above matched
                // on its main viewport's name.
                RhinoViewport viewport = targetView.ActiveViewport;
                // Rhino API requirement: the SECOND argument is the position to look FROM.
                // The FIRST argument is the target (look at) point.
                viewport.SetCameraLocations(state.Target, state.Location);
                if (state.IsPerspective)
                {
                    viewport.Camera35mmLensLength = state.LensLength;
                }
                // Only the up vector is set separately; the direction follows from the target and
                // location set above.
                viewport.CameraUp = state.Up;
                targetView.Redraw();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[welnoVo] Restore camera: {ex}");
            }
        }

        /// <summary>
        /// Adds a picture frame in 3D space aligned with the camera, as high as the viewport frustum
        /// and as wide as the image's aspect ratio makes it.
        /// </summary>
        internal bool CreatePictureFrameInViewport(string imagePath)
        {
            try
            {
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                if (doc == null)
                {
                    return false;
                }
                RhinoView view = doc.Views.ActiveView;
                if (view == null)
                {
                    return false;
                }
                // A missing state leaves storedState null, and each ?? below falls back to the
                // live viewport camera.
                _imageCameraStates.TryGetValue(imagePath, out CameraState storedState);
                // The image is opened only to read its pixel size; the using block releases the
                // file at the end.
                using (Image image = Image.FromFile(imagePath))
                {
                    RhinoViewport viewport = view.ActiveViewport;
                    Point3d cameraLoc = storedState?.Location ?? viewport.CameraLocation;
                    Point3d target = storedState?.Target ?? viewport.CameraTarget;
                    Vector3d direction = storedState?.Direction ?? viewport.CameraDirection;
                    Vector3d up = storedState?.Up ?? viewport.CameraUp;
                    // Rebuilds an orthonormal frame: right from direction × up, then up again from
                    // right × direction, so a stored up vector that is not exactly perpendicular
                    // to the direction is straightened.
                    direction.Unitize();
                    Vector3d right = Vector3d.CrossProduct(direction, up);
                    right.Unitize();
                    up = Vector3d.CrossProduct(right, direction);
                    up.Unitize();
                    double aspectRatio = (double)image.Width / image.Height;
                    // Use the actual render viewport frustum at the target.
                    double nearDistance;
                    double l;
                    double r;
                    double bot;
                    double t;
                    double farDistance;
                    // The frustum comes from the live viewport, not from storedState, so the
                    // frame's size follows the current view even when the camera position is a
                    // stored one.
                    if (!viewport.GetFrustum(out l, out r, out bot, out t, out nearDistance, out farDistance) || nearDistance <= 0)
                    {
                        // Fallback frustum: 10 units high at unit depth, widened by the viewport's
                        // aspect; for an 800x400 viewport that gives l = -10, r = 10, bot = -5, t
                        // = 5.
                        nearDistance = 1.0;
                        double vpAspect = (double)viewport.Size.Width / viewport.Size.Height;

                        const double frustumHeightAtUnitDepth = 10.0;

                        double frustumWidthAtUnitDepth = frustumHeightAtUnitDepth * vpAspect;
                        l = -frustumWidthAtUnitDepth * 0.5;
                        r = frustumWidthAtUnitDepth * 0.5;
                        bot = -frustumHeightAtUnitDepth * 0.5;
                        t = frustumHeightAtUnitDepth * 0.5;
                    }
                    double distance = cameraLoc.DistanceTo(target);
                    double planeDist = distance;
                    // If the camera sits at or inside the near distance, or almost on the target,
                    // the frame is pushed out to 1.5 times that distance (at least 0.1) so it lies
                    // in front of the camera.
                    if (planeDist <= nearDistance || planeDist < 0.1)
                    {
                        // For example, nearDistance 1 and a camera 0.05 from its target give
                        // planeDist = max(1.5, 0.1) = 1.5.
                        planeDist = Math.Max(nearDistance * 1.5, 0.1);
                    }
                    // Both centres are zero for a symmetric frustum; an off-centre frustum shifts
                    // the frame sideways or vertically by these amounts.
                    double xCenter = (l + r) * 0.5;
                    double yCenter = (bot + t) * 0.5;
                    double frustumH = Math.Abs(t - bot);
                    double frameHeight;
                    // Uses the live viewport's projection type, not the stored IsPerspective.
                    if (viewport.IsPerspectiveProjection)
                    {
                        // The frustum extents are measured at the near distance, so they grow linearly
                        // with depth. For example, with nearDistance = 1, bot = -0.5, t = 0.5 and
                        // planeDist = 20, the frame is 20 high.
                        double scale = planeDist / nearDistance;
                        frameHeight = frustumH * scale;
                        xCenter *= scale;
                        yCenter *= scale;
                    }
                    else
                    {
                        // Parallel-projection extents do not change with depth, so the near-plane
                        // height is used as is.
                        frameHeight = frustumH;
                    }
                    // The width follows the image, so an image captured at another aspect ratio
                    // than the viewport's is not stretched to the frustum.
                    double frameWidth = frameHeight * aspectRatio;
                    // The frame centre sits on the view axis at planeDist, moved by the frustum
                    // centre offsets along right and up.
                    Point3d planeCenter = cameraLoc + direction * planeDist;
                    planeCenter += right * xCenter;
                    planeCenter += up * yCenter;
                    // This moves from the centre to the lower-left corner, which becomes the plane
                    // origin, so the frame is centred on the view.
                    Point3d basePoint = planeCenter - right * (frameWidth / 2.0) - up * (frameHeight / 2.0);
                    var plane = new Plane(basePoint, right, up);
                    // A Guid.Empty result means Rhino added no object, and the method reports
                    // false.
                    Guid guid = doc.Objects.AddPictureFrame(plane, imagePath, false, frameWidth, frameHeight, false, false);
                    if (guid == Guid.Empty)
                    {
                        return false;
                    }
                    RhinoObject pictureObject = doc.Objects.FindId(guid);
                    if (pictureObject != null)
                    {
                        // Puts the frame on the current layer and sets it to the normal object
                        // mode; CommitChanges writes the changed attributes back into the
                        // document.
                        pictureObject.Attributes.LayerIndex = doc.Layers.CurrentLayerIndex;
                        pictureObject.Attributes.Mode = ObjectMode.Normal;
                        pictureObject.CommitChanges();
                    }
                    doc.Views.Redraw();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[welnoVo] CreatePictureFrame: {ex}");
                return false;
            }
        }

        /// <summary>
        /// If nothing selected, prompts for geometry pick. Writes selected objects to an OBJ in the temp folder.
        /// </summary>
        internal bool TryExportSelectedObjectsToObj(out string objPath)
        {
            // objPath stays null on every false return and is set only just before returning true.
            objPath = null;

            try
            {
                RhinoDoc doc = RhinoDoc.ActiveDoc;

                if (doc == null)
                {
                    RhinoApp.WriteLine("[welnoVo] ERROR: No active document");

                    return false;
                }

                // Objects already selected are exported without prompting, whatever their type;
                // the type filter below applies only to the interactive pick.
                List<RhinoObject> selectedObjects = doc.Objects.GetSelectedObjects(false, false).ToList();

                if (selectedObjects.Count == 0)
                {
                    RhinoApp.WriteLine(
                        "[welnoVo] Pick objects in Rhino to export to the welnoVo canvas (Enter = accept, Esc = cancel)");

                    var getObject = new global::Rhino.Input.Custom.GetObject();
                    getObject.SetCommandPrompt("Select objects to send to welnoVo (3D)");
                    getObject.GeometryFilter = ObjectType.Surface |
                                                 ObjectType.Brep |
                                                 ObjectType.Mesh |
                                                 ObjectType.SubD |
                                                 ObjectType.Extrusion;
                    getObject.SubObjectSelect = false;
                    getObject.GroupSelect = true;
                    getObject.EnablePreSelect(true, true);
                    // GetMultiple(1, 0) asks for at least one object with no upper limit; Esc or
                    // an empty pick leaves ObjectCount at zero.
                    getObject.GetMultiple(1, 0);

                    if (getObject.ObjectCount < 1)
                    {
                        RhinoApp.WriteLine("[welnoVo] 3D export cancelled.");

                        return false;
                    }

                    // Clears the selection and selects only the picked objects, because the OBJ
                    // writer below writes the current selection (WriteSelectedObjectsOnly).
                    doc.Objects.UnselectAll();

                    for (int i = 0; i < getObject.ObjectCount; i++)
                    {
                        RhinoObject rhinoObject = getObject.Object(i).Object();

                        if (rhinoObject != null)
                        {
                            doc.Objects.Select(rhinoObject.Id, true);
                        }
                    }

                    selectedObjects = doc.Objects.GetSelectedObjects(false, false).ToList();
                }

                if (selectedObjects.Count == 0)
                {
                    RhinoApp.WriteLine("[welnoVo] ERROR: No objects selected for export.");

                    return false;
                }

                // A new GUID in each name keeps every export's file unique in the system temp
                // folder; nothing here deletes these files.
                string tempDir = Path.GetTempPath();

                string objFilePath = Path.Combine(
                    tempDir,
                    $"welnovo_model_{Guid.NewGuid()}.obj");

                // SuppressAllInput and SuppressDialogBoxes keep the writer from prompting the user
                // during export.
                FileWriteOptions fileWriteOptions = new FileWriteOptions
                {
                    WriteSelectedObjectsOnly = true,
                    IncludeRenderMeshes = true,
                    WriteGeometryOnly = false,
                    SuppressAllInput = true,
                    SuppressDialogBoxes = true
                };

                // MapZtoY stays false because RemapObjZUpToYUp swaps the axes itself afterwards;
                // enabling both would turn the model twice.
                FileObjWriteOptions objWriteOptions = new FileObjWriteOptions(fileWriteOptions)
                {
                    UseRenderMeshes = true,
                    UseSimpleDialog = false,
                    ExportMaterialDefinitions = false,
                    ExportNormals = true,
                    ExportTcs = true,
                    MapZtoY = false,
                    MeshType = FileObjWriteOptions.VertexWelding.Normal
                };

                global::Rhino.PlugIns.WriteFileResult writeResult =
                    FileObj.Write(objFilePath, doc, objWriteOptions);

                // Success needs both the Success result code and the file on disk.
                if (writeResult == global::Rhino.PlugIns.WriteFileResult.Success && File.Exists(objFilePath))
                {
                    // A failed remap or centring only logs a warning; the export still returns
                    // true with the file as it stands.
                    if (!RemapObjZUpToYUp(objFilePath))
                        RhinoApp.WriteLine("[welnoVo] Warning: could not remap OBJ to Y-up; canvas may show 90° tilt.");

                    if (!CenterObjVerticesOnFileBoundingBox(objFilePath))
                        RhinoApp.WriteLine("[welnoVo] Warning: could not center vertices in OBJ file; canvas may be offset.");

                    objPath = objFilePath;

                    RhinoApp.WriteLine(
                        $"[welnoVo] ✓ Exported {selectedObjects.Count} object(s) to OBJ for canvas (Rhino geometry unchanged)");

                    return true;
                }

                RhinoApp.WriteLine(
                    "[welnoVo] ERROR: OBJ export failed. Try meshing objects or pick only mesh/BREP/surface/subd.");

                return false;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"[welnoVo] 3D export error: {ex.Message}");

                return false;
            }
        }

        /// <summary>
        /// OBJ from RhinoCommon is Z-up (third component of v lines is Rhino Z); the web canvas uses Y-up.
        /// (x,y,z)_Rhino -> (x, z, -y). Applies to v and vn lines in place; face lines reference only
        /// indices, so they do not change.
        /// </summary>
        /// <param name="path">Absolute path to the .obj on disk.</param>
        /// <returns>True if the file was read and rewritten (or needed no change), false on I/O error.</returns>
        private static bool RemapObjZUpToYUp(string path)
        {
            try
            {
                // The whole file is held in memory, edited line by line and written back to the
                // same path.
                string[] inputLines = File.ReadAllLines(path);
                bool modified = false;
                for (int i = 0; i < inputLines.Length; i++)
                {
                    string line = inputLines[i];
                    if (line.Length == 0)
                    {
                        continue;
                    }
                    string trimmed = line.TrimStart();
                    if (trimmed.Length == 0 || trimmed[0] == '#')
                    {
                        continue;
                    }
                    // Lines with fewer than four tokens are skipped, as are all prefixes except v
                    // and vn, so texture coordinates (vt) and face lines stay as written.
                    string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 4)
                    {
                        continue;
                    }
                    string prefix = parts[0];
                    if (prefix != "v" && prefix != "vn")
                    {
                        continue;
                    }
                    if (!double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double x))
                    {
                        continue;
                    }
                    if (!double.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double y))
                    {
                        continue;
                    }
                    if (!double.TryParse(parts[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double z))
                    {
                        continue;
                    }
                    // Example: "v 1 2 3" becomes "v 1 3 -2". Numbers are reformatted with the
                    // invariant culture, so their text form may differ from the writer's original
                    // digits.
                    if (parts.Length == 4)
                    {
                        inputLines[i] = string.Format(
                            System.Globalization.CultureInfo.InvariantCulture,
                            "{0} {1} {2} {3}",
                            prefix,
                            x,
                            z,
                            -y);
                        modified = true;
                        continue;
                    }
                    // Tokens after z, such as per-vertex colours, are copied unchanged after the
                    // new coordinates.
                    var build = new StringBuilder();
                    build.AppendFormat(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "{0} {1} {2} {3}",
                        prefix,
                        x,
                        z,
                        -y);
                    for (int t = 4; t < parts.Length; t++)
                    {
                        build.Append(' ');
                        build.Append(parts[t]);
                    }
                    inputLines[i] = build.ToString();
                    modified = true;
                }
                if (modified)
                {
                    // The write is skipped when no v or vn line was changed.
                    File.WriteAllLines(path, inputLines);
                }
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[welnoVo] OBJ Y-up remap: {ex}");

                return false;
            }
        }

        /// <summary>
        /// Shifts every <c>v</c> line by the midpoint of the file's vertex bounding box so the model
        /// is centered on the origin; scale does not change.
        /// </summary>
        /// <param name="path">Absolute path to the .obj.</param>
        /// <returns>True if the file was read and rewritten (or had no vertices); false on I/O error.</returns>
        private static bool CenterObjVerticesOnFileBoundingBox(string path)
        {
            try
            {
                string[] allLines = File.ReadAllLines(path);
                // Minimums start at MaxValue and maximums at MinValue so the first parsed vertex
                // sets both.
                double minX = double.MaxValue;
                double minY = double.MaxValue;
                double minZ = double.MaxValue;
                double maxX = double.MinValue;
                double maxY = double.MinValue;
                double maxZ = double.MinValue;
                bool hadVertex = false;
                foreach (string line in allLines)
                {
                    if (line.Length == 0)
                    {
                        continue;
                    }
                    string trimmed = line.TrimStart();
                    if (trimmed.Length == 0 || trimmed[0] == '#')
                    {
                        continue;
                    }
                    string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    // Only v lines count; vn lines are directions, so they are neither measured
                    // nor shifted.
                    if (parts.Length < 4 || parts[0] != "v")
                    {
                        continue;
                    }
                    if (!double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double x))
                    {
                        continue;
                    }
                    if (!double.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double y))
                    {
                        continue;
                    }
                    if (!double.TryParse(parts[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double z))
                    {
                        continue;
                    }
                    hadVertex = true;
                    if (x < minX)
                    {
                        minX = x;
                    }
                    if (x > maxX)
                    {
                        maxX = x;
                    }
                    if (y < minY)
                    {
                        minY = y;
                    }
                    if (y > maxY)
                    {
                        maxY = y;
                    }
                    if (z < minZ)
                    {
                        minZ = z;
                    }
                    if (z > maxZ)
                    {
                        maxZ = z;
                    }
                }
                // With no parseable vertex there is nothing to centre: the file is left untouched
                // and true is returned.
                if (!hadVertex)
                {
                    return true;
                }
                // Example: x ranging from -2 to 6 gives centerX 2, so a vertex at 6 becomes 4 and
                // the box then spans -4 to 4.
                double centerX = (minX + maxX) * 0.5;
                double centerY = (minY + maxY) * 0.5;
                double centerZ = (minZ + maxZ) * 0.5;
                // The second pass uses the same parsing rules as the first, so exactly the lines
                // that shaped the box are shifted.
                for (int i = 0; i < allLines.Length; i++)
                {
                    string line = allLines[i];
                    if (line.Length == 0)
                    {
                        continue;
                    }
                    string trimmed = line.TrimStart();
                    if (trimmed.Length == 0 || trimmed[0] == '#')
                    {
                        continue;
                    }
                    string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 4 || parts[0] != "v")
                    {
                        continue;
                    }
                    if (!double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double x))
                    {
                        continue;
                    }
                    if (!double.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double y))
                    {
                        continue;
                    }
                    if (!double.TryParse(parts[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double z))
                    {
                        continue;
                    }
                    x -= centerX;
                    y -= centerY;
                    z -= centerZ;
                    if (parts.Length == 4)
                    {
                        allLines[i] = string.Format(
                            System.Globalization.CultureInfo.InvariantCulture,
                            "v {0} {1} {2}",
                            x,
                            y,
                            z);
                    }
                    else
                    {
                        var build = new StringBuilder();
                        build.AppendFormat(
                            System.Globalization.CultureInfo.InvariantCulture,
                            "v {0} {1} {2}",
                            x,
                            y,
                            z);
                        for (int t = 4; t < parts.Length; t++)
                        {
                            build.Append(' ');
                            build.Append(parts[t]);
                        }
                        allLines[i] = build.ToString();
                    }
                }
                // Written whenever a vertex was found, even when the box was already centred on
                // the origin.
                File.WriteAllLines(path, allLines);

                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[welnoVo] OBJ centering: {ex}");

                return false;
            }
        }
    }
}
