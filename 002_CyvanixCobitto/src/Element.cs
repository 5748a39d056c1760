/*
 * Base types for document contents: every element has a name and a source path, and scene elements
 * add a world transform and a visibility flag.
 */
namespace Cyvanix.Cobitto
{
    /// <summary>
    /// ドキュメントに含まれる要素の基礎
    /// </summary>
    public class Element
    {
        /// <summary>如何なる要素にも名前が付けられている</summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>この要素が参照する実体へのパス</summary>
        public string Source { get; set; }
    }

    /// <summary>
    /// シーン要素
    /// </summary>
    public class SceneElement : Element
    {
        /// <summary>この要素がグローバル空間で持っている座向情報を取得・設定する</summary>
        public CbtxDualQuaternion Transform { get; set; }
        /// <summary>この要素が表示されているかどうかを取得・設定する</summary>
        public bool Visible { get; set; }

        /// <summary>
        /// New scene elements start at the identity transform and visible.
        /// </summary>
        public SceneElement()
        {
            this.Transform = DualQuaternion.Identity;
            this.Visible = true;
        }
    }
}
