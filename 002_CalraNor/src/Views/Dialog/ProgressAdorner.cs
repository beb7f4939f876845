/*
 * Lays a loading dialog over an element as its only visual child, sized to cover the whole
 * element. The adorner removes itself from its layer when the dialog's background worker
 * completes. Callers add it to the element's adorner layer and can reach the dialog through
 * GetDialog.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace CalraNor.Views.Dialog
{
    /// <summary>
    /// 控件遮罩：在控件上方显示半透明的加载框，任务完成后自行移除
    /// </summary>
    public class ProgressAdorner : Adorner
    {
        /// <summary>
        /// 唯一的子元素
        /// </summary>
        private readonly LoadingDialog dialog;

        public ProgressAdorner(UIElement element, string message) : base(element)
        {
            dialog = new LoadingDialog();
            dialog.SetMessage(message);
            // ARGB colour: black with a low alpha, so the element stays visible under the dialog.
            dialog.Background = (Brush)new BrushConverter().ConvertFromString("#55000000");
            // Parent is the adorner layer only after the adorner has been added to one, so an
            // adorner that was never added is not removed.
            dialog.worker.RunWorkerCompleted += (sender, e) =>
            {
                AdornerLayer layer = Parent as AdornerLayer;
                if (layer != null)
                {
                    layer.Remove(this);
                }
            };
            // WPF draws and hit-tests the dialog only because it is added as a visual child and
            // reported through VisualChildrenCount and GetVisualChild.
            AddVisualChild(dialog);
        }

        public LoadingDialog GetDialog()
        {
            return dialog;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index is ignored, because the count above is 1 and the only valid index is 0.
            return dialog;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The dialog is measured to the element's rendered size, not to the constraint, so it
            // covers exactly the adorned element.
            dialog.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        /// <summary>
        /// 遮罩覆盖整个控件
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            dialog.Arrange(new Rect(AdornedElement.RenderSize));
            return finalSize;
        }
    }
}
