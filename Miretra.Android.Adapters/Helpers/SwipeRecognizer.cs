/*
 * Turns touch input on a view into four-direction swipe callbacks. Installed as the view's touch
 * listener, it passes each MotionEvent to a GestureDetector, and the nested listener checks the
 * completed fling to invoke the left, right, top or bottom action. One sensitiveness value sets
 * both the minimum travel distance and the minimum fling speed.
 */
using Android.Content;
using Android.Views;
using System;

namespace Miretra.Android.Adapters.Helpers
{
    public class SwipeRecognizer : Java.Lang.Object, View.IOnTouchListener
    {
        readonly GestureDetector _swipeGestureDetector;

        /// <summary>
        /// Sensitiveness is compared against pixels of travel and against pixels per second of
        /// velocity, so raising it makes both checks stricter at once.
        /// </summary>
        public SwipeRecognizer(Context context, Action left, Action right, Action top, Action bottom, int sensitiveness = 100)
        {
            _swipeGestureDetector = new GestureDetector(context, new SwipeGestureListener(left, right, top, bottom, sensitiveness));
        }        

        public bool OnTouch(View v, MotionEvent e)
        {
           // The detector's answer becomes the listener's answer, telling the view whether this
           // event was consumed.
           return _swipeGestureDetector.OnTouchEvent(e);
        }

        public class SwipeGestureListener : GestureDetector.SimpleOnGestureListener
        {
            private readonly Action _left;
            private readonly Action _right;
            private readonly Action _top;
            private readonly Action _bottom;
            private readonly int _swipeTreshold;
            private readonly int _swipeVelocityTreshold;

            public SwipeGestureListener(Action left, Action right, Action top, Action bottom, int sensitiveness)
            {
                _left = left;
                _right = right;
                _top = top;
                _bottom = bottom;
                _swipeVelocityTreshold = sensitiveness;
                _swipeTreshold = sensitiveness;
            }

            /// <summary>
            /// Returning true makes the detector report ACTION_DOWN as consumed, so the view keeps
            /// delivering the rest of the gesture and OnFling can be reached.
            /// </summary>
            public override bool OnDown(MotionEvent e) => true;

            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                bool result = false;

                // With either event missing, no action runs and the fling is reported as not
                // handled.
                if (e1 == null || e2 == null)
                {
                    return false;
                }

                var yDiff = e2.GetY() - e1.GetY();
                var xDiff = e2.GetX() - e1.GetX();

                // The axis with the larger movement wins, and ties go to the vertical branch. For
                // example, with sensitiveness 100, xDiff 150, yDiff -40 and velocityX 300 pass the
                // horizontal checks and invoke right.
                if (Math.Abs(xDiff) > Math.Abs(yDiff))
                {
                    if (Math.Abs(xDiff) > _swipeTreshold && Math.Abs(velocityX) > _swipeVelocityTreshold)
                    {
                        if (xDiff > 0)
                        {
                            _right?.Invoke();
                        }
                        else
                        {
                            _left?.Invoke();
                        }

                        result = true;
                    }
                }
                else if (Math.Abs(yDiff) > _swipeTreshold && Math.Abs(velocityY) > _swipeVelocityTreshold)
                {
                    if (yDiff > 0)
                    {
                        _bottom?.Invoke();
                    }
                    else
                    {
                        _top?.Invoke();
                    }

                    result = true;
                }

                return result;
            }
        }
    }
}
