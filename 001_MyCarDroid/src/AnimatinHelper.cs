// Collapse and expand with expressed weight from parent's layout

using Android.Views;
using Android.Widget;
using Android.Views.Animations;

namespace MyCar.Droid
{
    /// <summary>
    /// Shrinks a view's LinearLayout weight from its current value by the given amount over 200 ms.
    /// The default of -1 means all of it, down to 0.
    /// </summary>
    public class AnimationCollapseWeight : Android.Views.Animations.Animation
    {
        View mView;
        LinearLayout.LayoutParams mViewParams;
        float Weight;
        float ViewWeight;

        public AnimationCollapseWeight(View view, float weight = -1)
        {
            mView = view;
            mViewParams = (LinearLayout.LayoutParams)mView.LayoutParameters;
            ViewWeight = mViewParams.Weight;

            Weight = weight == -1 ? ViewWeight : weight;
            Duration = 200;
        }
        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            // For example, with weight 2 and interpolatedTime 0.5, the weight is 1.
            mViewParams.Weight = ViewWeight - Weight * interpolatedTime;
            mView.RequestLayout();
        }

        public override bool WillChangeBounds()
        {
            return false;
        }
    }

    /// <summary>
    /// Grows a view's LinearLayout weight. The view is made visible when the animation is created.
    /// </summary>
    public class AnimationExpandWeight : Android.Views.Animations.Animation
    {
        View mView;
        LinearLayout.LayoutParams mViewParams;
        float Weight;
        float ViewWeight;

        /// <summary>
        /// Animates from 0 up to the weight the view has now. That weight must be set before
        /// construction.
        /// </summary>
        public AnimationExpandWeight(View view)
        {
            mView = view;
            mViewParams = (LinearLayout.LayoutParams)mView.LayoutParameters;
            ViewWeight = 0;
            Weight = mViewParams.Weight;

            view.Visibility = ViewStates.Visible;
            Duration = 200;

            AnimationStart += (sender, e) => { };
        }

        /// <summary>
        /// Adds the given weight to the weight the view has when the animation starts, over 500 ms.
        /// It is read again on AnimationStart, so changes made after construction are included.
        /// </summary>
        public AnimationExpandWeight(View view, float weight)
        {
            mView = view;
            mViewParams = (LinearLayout.LayoutParams)mView.LayoutParameters;
            ViewWeight = mViewParams.Weight;
            Weight = weight;

            view.Visibility = ViewStates.Visible;
            Duration = 500;
            AnimationStart += (sender, e) => {
                ViewWeight = mViewParams.Weight;
            };
        }

        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            mViewParams.Weight = ViewWeight + Weight * interpolatedTime;
            mView.RequestLayout();
        }

        public override bool WillChangeBounds()
        {
            return true;
        }

    }
}
