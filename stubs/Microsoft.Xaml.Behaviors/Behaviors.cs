// スタブ: 外部ライブラリ Microsoft.Xaml.Behaviors の代替（レジストリから入手できないため）。
// このプロジェクトのファイルが使うメンバーだけを、呼び出し元から書き起こしたもの。
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>要素に機能を付け加えるビヘイビアの基底クラス</summary>
    public abstract class Behavior : DependencyObject
    {
        internal abstract void Attach(DependencyObject dependencyObject);

        internal abstract void Detach();
    }

    /// <summary>型 T の要素に付け加えるビヘイビア</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        /// <summary>ビヘイビアを付けた要素</summary>
        protected T AssociatedObject { get; private set; }

        /// <summary>
        /// The library's Attach throws InvalidOperationException when the behavior is already
        /// attached to another element or when the element has the wrong type. This stub only
        /// casts, so a wrong type throws InvalidCastException and a second attach silently replaces
        /// AssociatedObject.
        /// </summary>
        internal override void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        internal override void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }

    /// <summary>要素に付けたビヘイビアの一覧。追加で付け、削除で外す</summary>
    public class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(owner);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }
    }

    /// <summary>XAML から Interaction.Behaviors でビヘイビアを付けるための添付プロパティ</summary>
    public static class Interaction
    {
        // XAML が直接値を設定しないよう、登録名は Behaviors と別にしておく
        private static readonly DependencyProperty ShadowBehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(ShadowBehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(ShadowBehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
