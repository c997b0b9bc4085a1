/*
 * Turns the x and y parts of a gravity vector into one of four orientation words and wraps the
 * word in a JavaScript assignment.
 */
using System;

namespace BraneRix.SharedWikitube
{
    public class DeviceOrientationMediator
    {
        public static readonly DeviceOrientationMediator Shared = new DeviceOrientationMediator();

        private DeviceOrientationMediator()
        {
            
        }

        private static string OrientationFromGravityVector(float x, float y)
        {
            // x decides only when its magnitude exceeds that of y by more than 1. For example,
            // x=-9, y=0.5 gives 8.5, so "right". With x=0.3, y=-9.5 the test fails, and y<-1 gives
            // "down". Any y of -1 or above gives "up".
            if (Math.Abs(x) - Math.Abs(y) > 1.0f)
            {
                if (x < 0.0f)
                {
                    return JsDeviceOrientaionRight;
                }
                else
                {
                    return JsDeviceOrientaionLeft;
                }
            }
            else
            {
                if (y < -1.0f)
                {
                    return JsDeviceOrientaionDown;
                }
                else
                {
                    return JsDeviceOrientaionUp;
                }
            }
        }

        public string JsStringToMediateOrientationFromGravityVector(float x, float y)
        {
            string deviceOrientation = OrientationFromGravityVector(x, y);
  
            // For x=0, y=-9.8 this yields: deviceOrientation = 'down';
            string jsString = $"{JsDeviceOrientaionVariableName} = '{deviceOrientation}';";    

            return jsString;
        }

        public const string JsDeviceOrientaionVariableName = "deviceOrientation";
        public const string JsDeviceOrientaionUp = "up";
        public const string JsDeviceOrientaionDown = "down";
        public const string JsDeviceOrientaionLeft = "left";
        public const string JsDeviceOrientaionRight = "right";
    }
}
