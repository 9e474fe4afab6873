/*
 * Represents one anime category as a bindable id and name pair, and keeps a fixed table of known
 * categories with a lookup from id to display name. Both setters raise change notification, so
 * bound views refresh when either value changes.
 */
using FirstFloor.ModernUI.Presentation;
using System.Collections.Generic;
using System.Linq;

namespace Torlatro.Acplay.Client.AppWindow
{
    /// <summary>
    /// 代表动漫的类型
    /// </summary>
    public class AnimeType : NotifyPropertyChanged
    {
        private int typeId;
        public int TypeId
        {
            get { return typeId; }
            set { typeId = value; OnPropertyChanged("TypeId"); }
        }

        private string typeName;
        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; OnPropertyChanged("TypeName"); }
        }

        #region 静态方法
        /// <summary>
        /// Built once when the class is first used. Every lookup shares this list, and the lists
        /// returned by GetTypeList are separate copies.
        /// </summary>
        private static readonly List<AnimeType> typeList = GetTypeList();

        /// <summary>
        /// Returns a new list on each call. The ids have gaps: 8, 9, 11 to 19 and 21 to 98 have no
        /// entry.
        /// </summary>
        public static List<AnimeType> GetTypeList()
        {
            return new List<AnimeType>()
            {
                new AnimeType(){TypeName="未知类型", TypeId=0 },
                new AnimeType(){TypeName="TV动画", TypeId=1 },
                new AnimeType(){TypeName="OVA动画", TypeId=2 },
                new AnimeType(){TypeName="电影动画", TypeId=3 },
                new AnimeType(){TypeName="Web动画", TypeId=4 },
                new AnimeType(){TypeName="其他动画", TypeId=5 },
                new AnimeType(){TypeName="日剧电影/连续剧", TypeId=6 },
                new AnimeType(){TypeName="电视综艺", TypeId=7 },
                new AnimeType(){TypeName="特摄/偶人节目", TypeId=10 },
                new AnimeType(){TypeName="主题曲/素材合集", TypeId=20 },
                new AnimeType(){TypeName="测试视频", TypeId=99 }
            };
        }

        /// <summary>
        /// First throws InvalidOperationException when no entry matches. For example, 3 returns
        /// "电影动画" and 8 throws.
        /// </summary>
        public static string GetTypeDescription(int typeId)
        {
            return typeList.First(a => { return a.TypeId == typeId; }).TypeName;
        }
        #endregion
    }
}
