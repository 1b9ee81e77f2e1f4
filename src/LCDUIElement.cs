/*
 * Holds an ordered list of LCD UI elements and drives them against an LCDDevice. Init calls
 * Initialize and Draw calls Update on each element in insertion order. The IList members pass
 * straight through to the inner List, except CopyTo. In the Alignment enum, Bottom (0x03) has the
 * same bits as Right | Top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace VELNONIA.OzDCU
{
    /// <summary>
    /// 指示当前集合中元素的对齐方向
    /// </summary>
    [Flags]
    public enum Alignment
    {
        /// <summary>
        /// 文本相对区块水平居左
        /// </summary>
        Left = 0x00,

        /// <summary>
        /// 文本相对区块水平居右
        /// </summary>
        Right = 0x01,

        /// <summary>
        /// 文本相对区块垂直居顶
        /// </summary>
        Top = 0x02,

        /// <summary>
        /// 文本相对区块垂直居底
        /// </summary>
        Bottom = 0x03,

        /// <summary>
        /// 文本相对区块水平垂直居中
        /// </summary>
        Center = 0x04,
    }

    /// <summary>
    /// LCD显示区元素集合类
    /// </summary>
    /// <remarks>
    /// 负责渲染区域内虚显文本
    /// </remarks>
    public class LCDUIElements : IList<LCDUIElement>
    {
        /// <summary>
        /// The list order is the order in which elements are initialized and drawn.
        /// </summary>
        private List<LCDUIElement> _list = new List<LCDUIElement>();

        #region IList<LCDUIElement> 成员

        public int IndexOf(LCDUIElement item)
        {
            return _list.IndexOf(item);
        }

        public void Insert(int index, LCDUIElement item)
        {
            _list.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
        }

        public LCDUIElement this[int index]
        {
            get
            {
                return _list[index];
            }
            set
            {
                _list[index] = value;
            }
        }

        #endregion

        #region ICollection<LCDUIElement> 成员

        public void Add(LCDUIElement item)
        {
            _list.Add(item);
        }

        public void Clear()
        {
            _list.Clear();
        }

        public bool Contains(LCDUIElement item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(LCDUIElement[] array, int arrayIndex)
        {
            int idx = arrayIndex;
            foreach (var e in _list)
            {
                // Copying stops silently when the array is full instead of throwing; for example,
                // five elements copied into a four-slot array at index 2 copy only the first two.
                if (idx == array.Length)
                    break;

                array[idx] = e;
                idx++;
            }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(LCDUIElement item)
        {
            return _list.Remove(item);
        }

        #endregion

        #region IEnumerable<LCDUIElement> 成员

        public IEnumerator<LCDUIElement> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region IEnumerable 成员

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// 渲染方法，在每次仿真步进时期被 LCDRenderer 调用
        /// </summary>
        /// <param name="dev"></param>
        public void Draw(LCDDevice dev)
        {
            // Adding or removing elements while this loop runs makes the List enumerator throw
            // InvalidOperationException.
            foreach (var e in _list)
            {
                e.Update(dev);
            }
        }

        /// <summary>
        /// 初始化设备，每次当集合发生变化时都会被 LCDRenderer 调用
        /// </summary>
        /// <param name="dev"></param>
        public void Init(LCDDevice dev)
        {
            // Init and Draw both walk the same list, so an element added after Init is drawn
            // without first being initialized until Init runs again.
            foreach (var e in _list)
            {
                e.Initialize(dev);
            }
        }
    }
}
