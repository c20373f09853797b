/*
 * Turns WPF ink strokes into recognizer point paths and keeps the registered ones in a list,
 * matched to their strokes by the stroke's GetHashCode. AddPointPath registers a stroke,
 * GetPointPath rebuilds a registered path's points from the stroke's current stylus points, and
 * RemovePointPath drops it. ExportJsonText writes the registered paths to JSON, and GetStrokes
 * reads such JSON back into new, unregistered strokes, keeping only coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Ink;
using System.Windows.Input;
using Newtonsoft.Json;
using Sunia.HWREngine.SDK;
using Sunia.HWREngine.SDK.Enums;
using Sunia.HWREngine.SDK.Interfaces;

namespace GarneLor.HWR.Wpf
{
    public class WpfStrokeManager
    {
        private List<RecognizePath> _recognizePaths;
        public WpfStrokeManager()
        {
            _recognizePaths = new List<RecognizePath>();
        }

        public RecognizePath AddPointPath(Stroke stroke)
        {
            RecognizePath path = new RecognizePath();
            List<IRecognizePoint> points = new List<IRecognizePoint>();
            // A stroke with no points gets an empty path that has no Id and is not registered.
            if(stroke.StylusPoints == null || stroke.StylusPoints.Count == 0)
            {
                return path;
            }
            path.Id = stroke.GetHashCode();
            foreach (var p in stroke.StylusPoints)
            {
                points.Add(new RecognizePoint((float)p.X, (float)p.Y, 0, 1));
            }

            // Last is marked before First, so a one-point stroke ends up as a single ACTION_DOWN
            // point with no ACTION_UP.
            points.Last().Action = (int)ActionEvent.ACTION_UP;
            points.First().Action = (int)ActionEvent.ACTION_DOWN;
            path.RecognizePoints = points;
            _recognizePaths.Add(path);
            return path;
        }

        /// <summary>
        /// Same point conversion as AddPointPath, but no path is built and nothing is registered.
        /// </summary>
        public List<IRecognizePoint> StrokeToPointPath(Stroke stroke)
        {
            List<IRecognizePoint> points = new List<IRecognizePoint>();
            if (stroke.StylusPoints == null || stroke.StylusPoints.Count == 0)
            {
                return points;
            }
            foreach (var p in stroke.StylusPoints)
            {
                points.Add(new RecognizePoint((float)p.X, (float)p.Y, 0, 1));
            }

            points.Last().Action = (int)ActionEvent.ACTION_UP;
            points.First().Action = (int)ActionEvent.ACTION_DOWN;
            return points;
        }

        public RecognizePath GetPointPath(Stroke stroke)
        {
            // Where is lazy, so Count and First each rerun the filter; if several paths share the
            // hash, only the first is refreshed.
            var path = _recognizePaths.Where(p => p.Id == stroke.GetHashCode());
            if (path.Count() > 0)
            {
                var track = path.First();
                List<IRecognizePoint> points = new List<IRecognizePoint>();
                // With no current points, the stored path comes back unchanged rather than
                // emptied.
                if(stroke.StylusPoints == null || stroke.StylusPoints.Count == 0)
                {
                    return track;
                }
                track.Id = stroke.GetHashCode();
                foreach (var p in stroke.StylusPoints)
                {
                    points.Add(new RecognizePoint((float)p.X, (float)p.Y, 0, 1));
                }

                points.Last().Action = (int)ActionEvent.ACTION_UP;
                points.First().Action = (int)ActionEvent.ACTION_DOWN;
                track.RecognizePoints = points;
                return track;
            }
            // Null means the stroke was never registered or was already removed.
            return null;
        }

        /// <summary>
        /// Returns the removed path's StrokeId, or 0 when no path matches; this class never sets
        /// StrokeId itself.
        /// </summary>
        public int RemovePointPath(Stroke stroke)
        {
            var strokeId = 0;
            var path = _recognizePaths.Where(p => p.Id == stroke.GetHashCode());
            if (path.Count() > 0)
            {
                strokeId = path.First().StrokeId;
                _recognizePaths.Remove(path.First());
            }

            return strokeId;
        }

        public string ExportJsonText()
        {
            // With no registered paths the result is null, not an empty JSON array.
            if (_recognizePaths.Count > 0)
            {
                var paths = new List<object>();
                foreach (var p in _recognizePaths)
                {
                    var points = new List<object>();
                    foreach (var item in p.RecognizePoints)
                    {
                        // Action is written as the ActionEvent member name, e.g. ACTION_DOWN, or
                        // as its number if no member has that value.
                        points.Add(new
                        {
                            action = ((ActionEvent)item.Action).ToString(),
                            t = item.T,
                            x = item.X,
                            y = item.Y,
                        });
                    }
                    paths.Add(new
                    {
                        strokeId = p.StrokeId,
                        mPoints = points,
                    });
                }

                return JsonConvert.SerializeObject(paths);
            }

            return null;
        }

        /// <summary>
        /// Only each point's x and y are read; action, t and strokeId are ignored, and the new
        /// strokes are not registered.
        /// </summary>
        public List<Stroke> GetStrokes(string content)
        {
            var strokes = new List<Stroke>();
            try
            {
                var paths = JsonConvert.DeserializeObject<List<Object>>(content);
                if (paths != null)
                {
                    foreach (dynamic path in paths)
                    {
                        StylusPointCollection s = new StylusPointCollection();
                        foreach (var item in path.mPoints)
                        {
                            s.Add(new StylusPoint(Convert.ToDouble(item.x), Convert.ToDouble(item.y)));
                        }
                        strokes.Add(new Stroke(s));
                    }

                }
            }
            catch (Exception e)
            {
                // Any failure, such as malformed JSON or a path without mPoints, is logged, and
                // the strokes built before it are still returned.
                Logger.Error(e);
            }
            return strokes;
        }

        /// <summary>
        /// Only forgets registered paths; the strokes themselves are untouched.
        /// </summary>
        public void Clear()
        {
            _recognizePaths.Clear();
        }
    }
}
