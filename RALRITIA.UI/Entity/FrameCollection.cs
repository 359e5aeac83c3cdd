/*
 * Keeps the user's frame definitions as a lazily created singleton, ordered by a numeric ID built
 * from sheet size and extent. The list stays empty until ReadFromFile runs, which loads the
 * per-user JSON file or, if that file is absent, builds, writes and returns a default set. Add
 * assigns a frame's name and ID and inserts it in ID order, and Save writes the whole list back.
 * Every member locks one static object, the same one the Instance getter uses, so calls from
 * different threads run one at a time.
 */
using System.IO;
using System.Collections.Generic;


using Newtonsoft.Json;

using RALRITIA.Common;

namespace RALRITIA.UI.Entity
{
    /// <summary>
    /// 图框集合, 保存在 $USER_DATA_FOLDER\frames.json, JSON 格式
    /// 第一次使用时, 如果 frames.json 文件不存在则生成一个默认的图框集, 含有常用的图框
    /// </summary>
    public class FrameCollection : ICollection<Frame>
    {
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from building two instances.
        /// </summary>
        public static FrameCollection Instance
        {
            get
            {
                if(_instance == null)
                {
                    lock(locker)
                    {
                        if(_instance == null)
                        {
                            _instance = new FrameCollection();
                        }
                    }
                }

                return _instance;
            }
        }

        public int Count
        {
            get
            {
                return _frames.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Drops the singleton, so the next Instance call builds a fresh, empty collection that
        /// must be read again; references already held keep the old object.
        /// </summary>
        public void KillInstance()
        {
            lock(locker)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Loads only while the list is empty, so a second call keeps frames already added rather
        /// than rereading the file.
        /// </summary>
        public void ReadFromFile()
        {
            lock(locker)
            {
                if(_frames.Count == 0)
                {
                    _frames = ReadFrames();
                }
            }
        }

        /// <summary>
        /// Name and ID are recomputed from Size and Extent, replacing any values the caller set. A
        /// frame whose ID already exists throws ArgumentException. Otherwise it goes before the
        /// first frame with a larger numeric ID, or at the end: A1 with extent Four (ID 1004),
        /// added to a list holding 1002 and 1006, lands between them.
        /// </summary>
        public void Add(Frame item)
        {
            lock(locker)
            {
                item.Name = ComputeFrameName(item.Size, item.Extent);
                item.ID = ComputeFrameID(item.Size, item.Extent);

                foreach(var frame in _frames)
                {
                    if(frame.ID == item.ID)
                    {
                        throw new System.ArgumentException("该图框已存在");
                    }
                }

                Frame current = null;
                foreach(var frame in _frames)
                {
                    if(System.Convert.ToInt32(frame.ID) > System.Convert.ToInt32(item.ID))
                    {
                        current = frame;
                        break;
                    }
                }

                if(current == null)
                {
                    _frames.AddLast(item);
                }
                else
                {
                    _frames.AddBefore(_frames.Find(current), item);
                }
            }
        }

        /// <summary>
        /// Overwrites the file with the whole list as one JSON array, creating the folder only when
        /// the file is missing. The path comes from the current user's ID, which is passed as null
        /// when UserInfo.User is null.
        /// </summary>
        public void Save()
        {
            lock(locker)
            {
                string framesPath = PathHelper.GetFramePath(AppHelper.AppInfo.UserInfo.User?.userId);
                if(!File.Exists(framesPath))
                {
                    Microsoft.VisualBasic.FileIO.FileSystem.CreateDirectory(Path.GetDirectoryName(framesPath));
                }
                using(var sw = new StreamWriter(framesPath, append:false))
                {
                    sw.WriteLine(JsonConvert.SerializeObject(_frames));
                    sw.Flush();
                }
            }
        }

        public void Clear()
        {
            lock(locker)
            {
                _frames.Clear();
            }
        }

        public bool Contains(Frame item)
        {
            lock(locker)
            {
                return _frames.Contains(item);
            }
        }

        public void CopyTo(Frame[] array, int arrayIndex)
        {
            lock(locker)
            {
                _frames.CopyTo(array, arrayIndex);
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            lock(locker)
            {
                return _frames.GetEnumerator();
            }
        }

        System.Collections.Generic.IEnumerator<Frame> IEnumerable<Frame>.GetEnumerator()
        {
            lock(locker)
            {
                return _frames.GetEnumerator();
            }
        }

        public bool Remove(Frame item)
        {
            lock(locker)
            {
                return _frames.Remove(item);
            }
        }

        /// <summary>
        /// 长宽比范围: 所有图框短边/长边的最小值和最大值, 以及最短的短边, 如 A4 为 210
        /// </summary>
        public void GetChangkuanbi(out double minRatio, out double maxRatio, out double minShortSide)
        {
            // For A4 at 297×210 the ratio is 210/297 ≈ 0.707 and the short side is 210. With no
            // frames, the outputs stay at double.MaxValue, 0 and double.MaxValue.
            lock(locker)
            {
                minRatio = double.MaxValue;
                maxRatio = 0;
                minShortSide = double.MaxValue;
                foreach(var frame in _frames)
                {
                    var size = frame.Measurement;
                    double shortSide = System.Math.Min(size.Width, size.Height);
                    double ratio = shortSide / System.Math.Max(size.Width, size.Height);
                    minRatio = System.Math.Min(minRatio, ratio);
                    maxRatio = System.Math.Max(maxRatio, ratio);
                    minShortSide = System.Math.Min(minShortSide, shortSide);
                }
            }
        }

        static FrameCollection _instance = null;
        /// <summary>
        /// Static and shared by Instance, KillInstance and every member method, so one lock guards
        /// both the singleton reference and the list.
        /// </summary>
        static object locker = new object();

        /// <summary>
        /// Sorted by numeric ID when filled through Add or the default set; a list read from file
        /// keeps the file's order.
        /// </summary>
        LinkedList<Frame> _frames = new LinkedList<Frame>();

        // 为了方便枚举系统允许的图幅和比例
        Dictionary<FrameSize, List<FrameExtent>> _initialExtents = new Dictionary<FrameSize, List<FrameExtent>>();
        private FrameCollection()
        {
            InitExtentDict();
        }

        /// <summary>
        /// Lists the allowed extents per size. A0 takes all nine from Zero to Eight, A1 and A2 take
        /// the even ones, A3 takes Zero, Four and Eight, and A4 takes only Zero, 23 combinations in
        /// all. The first loop creates every key, which A0's Add calls need.
        /// </summary>
        private void InitExtentDict()
        {
            int sizeNum = (int)FrameSize.A4;
            for(int s = 0; s <= sizeNum; ++s)
            {
                _initialExtents.Add((FrameSize)s, new List<FrameExtent>());
            }

            int extentNum = (int)FrameExtent.Eight;
            for(int e = 0; e <= extentNum; ++e)
            {
                _initialExtents[FrameSize.A0].Add((FrameExtent)e);
            }

            _initialExtents[FrameSize.A1] = new List<FrameExtent> 
            { 
                FrameExtent.Zero, FrameExtent.Two, FrameExtent.Four, FrameExtent.Six, FrameExtent.Eight
            };

            _initialExtents[FrameSize.A2] = new List<FrameExtent> 
            { 
                FrameExtent.Zero, FrameExtent.Two, FrameExtent.Four, FrameExtent.Six, FrameExtent.Eight 
            };

            _initialExtents[FrameSize.A3] = new List<FrameExtent> 
            { 
                FrameExtent.Zero, FrameExtent.Four, FrameExtent.Eight 
            };

            _initialExtents[FrameSize.A4] = new List<FrameExtent> 
            { 
                FrameExtent.Zero
            };
        }

        /// <summary>
        /// Names and IDs stored in the file are used as read, not recomputed. With no file, the 23
        /// defaults are built in size-then-extent order, written out and returned, so the file
        /// exists after the first read.
        /// </summary>
        private LinkedList<Frame> ReadFrames()
        {

            string framesPath = PathHelper.GetFramePath(AppHelper.AppInfo.UserInfo.User?.userId);

            if(File.Exists(framesPath))
            {
                using(var sr = new StreamReader(framesPath))
                {
                    // 反序列化使用 List<Frame>, 然后使用它初始化LinkedList
                    return new LinkedList<Frame>(JsonConvert.DeserializeObject<List<Frame>>(sr.ReadToEnd()));
                }
            }
            else
            {
                // 对应系统支持的图幅, 生成默认的图框集合
                List<Frame> frames = new List<Frame>();
                for(int s = (int)FrameSize.A0; s <= (int)FrameSize.A4; ++s)
                {
                    foreach(var extent in _initialExtents[(FrameSize)s])
                    {
                        Frame f = new Frame { Size = (FrameSize)s, Extent = extent };
                        f.Name = ComputeFrameName(f.Size, f.Extent);
                        f.ID = ComputeFrameID(f.Size, f.Extent);
                        frames.Add(f);
                    }
                }

                Microsoft.VisualBasic.FileIO.FileSystem.CreateDirectory(Path.GetDirectoryName(framesPath));
                using(var sw = new StreamWriter(framesPath))
                {
                    sw.WriteLine(JsonConvert.SerializeObject(frames));
                    sw.Flush();
                }

                // 使用默认的图框序列初始化 LinkedList
                return new LinkedList<Frame>(frames);
            }
        }

        /// <summary>
        /// Size × 1000 + extent, so sorting by ID sorts by size and then extent; for example, A2
        /// with Six gives "2006". Add parses these strings with Convert.ToInt32.
        /// </summary>
        private string ComputeFrameID(FrameSize frameSize, FrameExtent frameExtent)
        {
            return ((int)frameSize * 1000 + (int)frameExtent).ToString();
        }

        // 根据图幅和比例生成图框名称
        private string ComputeFrameName(FrameSize frameSize, FrameExtent frameExtent)
        {
            // Extent is counted in eighths and the fraction is reduced: Zero gives "A3", Eight
            // gives "A3+1", and A1 with Six gives 6/8, gcd 2, "A1+3/4".
            float extent = (int)frameExtent / 8.0f;
            string frameName = string.Empty;
            if(extent == 0.0f)
            {
                frameName = System.Enum.GetName(typeof(FrameSize), (int)frameSize);
            }
            else if(frameExtent == FrameExtent.Eight)
            {
                frameName = string.Format("{0}+1", System.Enum.GetName(typeof(FrameSize), (int)frameSize));
            }
            else
            {
                int divisor = this.GreatestCommonDivisor((int)frameExtent, (int)FrameExtent.Eight);
                frameName = string.Format("{0}+{1}/{2}",
                                              System.Enum.GetName(typeof(FrameSize), (int)frameSize),
                                              (int)frameExtent / divisor,
                                              (int)FrameExtent.Eight / divisor);
            }

            return frameName;
        }

		/// <summary>
		/// Euclid's algorithm by repeated remainders: gcd(6, 8) runs 6%8=6, 8%6=2, 6%2=0 and
		/// returns 2. Callers pass m from 1 to 7 and n as 8, so y never reaches zero.
		/// </summary>
		private int GreatestCommonDivisor(int m, int n)
		{
			int x = m;
			int y = n;
			int result;
			while(true)
			{
				if(x % y == 0)
				{
					result = y;
					break;
				}
				int remainder = x % y;
				x = y;
				y = remainder;
			}

			return result;
		}
    }
}
