/*
 * Fills two text templates to produce the page and script that the AR world loads. HtmlString puts
 * the script file name into the page. JsString turns each model into a World.addEntry line, then
 * fills in the target collection file, model directory, scale, offset and device orientation
 * names. In the generated script, recognizing an image creates its model once, reports progress
 * through AR.platform.sendJSONObject, and adds the model to the set that touch gestures act on.
 * Losing the image resets the model's rotation and scale. The builder's fields never change after
 * construction, and only the static name counter advances between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using BraneRix.SharedWikitube.Model;

namespace BraneRix.SharedWikitube
{
    /// <summary>
    /// Builds the HTML page and script the world loads; file and directory names are inserted as
    /// given.
    /// </summary>
    public class WikitudeWebContentBuilder
    {
        /// <summary>
        /// Used only by HtmlString, as the src of the page's second script tag; a name without a
        /// leading slash is resolved relative to the page.
        /// </summary>
        private readonly string _javascriptFileName;
        /// <summary>
        /// Inserted raw inside double quotes as the argument of AR.TargetCollectionResource, so the
        /// tracker reads every image target from this one file.
        /// </summary>
        private readonly string _imageTargetsFileName;
        /// <summary>
        /// Inserted raw inside single quotes as World.modelsDirectoryName; addModel joins it to
        /// each model file name with '/', so directory "models" and file "m1" load "models/m1".
        /// </summary>
        private readonly string _modelsDirectoryName;

        /// <summary>
        /// Written into the script as the model's starting and reset scale.
        /// </summary>
        private const float Default3DModelScale = 0.03f;
        /// <summary>
        /// Written into the script as World.spacingBottom, the z translate of each model when it is
        /// created. onImageLost resets rotation and scale but not the translate, so this offset
        /// stays fixed. ToString with the invariant culture writes it as "0.175".
        /// </summary>
        private const float SpacingBottom = 0.175f;

        /// <summary>
        /// Static so variable names stay unique across every builder and every JsString call; it
        /// only grows.
        /// </summary>
        private static int _jsModelVariableNameId = 0;

        /// <summary>
        /// Stores the three names and nothing else: no page or script is built until HtmlString or
        /// JsString is called, so one builder can produce output many times.
        /// </summary>
        public WikitudeWebContentBuilder(string javascriptFileName, string imageTargetsFileName, string modelsDirectoryName)
        {
            // None of the names is checked for null or content; a null name reaches string.Replace
            // when the output is built.
            _javascriptFileName = javascriptFileName;
            _imageTargetsFileName = imageTargetsFileName;
            _modelsDirectoryName = modelsDirectoryName;
        }

        /// <summary>
        /// Verbatim string, so each doubled quote becomes one quote in the output. $jsFileName is
        /// its only placeholder. The page's script tag comes after architect.js.
        /// </summary>
        private const string HtmlContent = @"
<!DOCTYPE HTML>
<html>
<head>
    <meta http-equiv=""Content-Type"" content=""text/html; charset=UTF-8"" />
    <meta content=""width=device-width,initial-scale=1,maximum-scale=5,user-scalable=yes"" name=""viewport"">

    <!-- disables pinch-scaling of the webview, so that gestures only do what they're supposed to -->
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no"" />

    <!-- Wikitude Technical Support: The https://www.wikitiude.com/libs/architect.js include does not require a internet connection as it's load request is intercepted by the Wikitude SDK directly. -->
    <script src=""https://www.wikitude.com/libs/architect.js""></script>

</head>
<body>
<div data-role=""page"" id=""page1"" style=""background: none;""></div>
<script src=""$jsFileName""></script>
</body>
</html>
";

        /// <summary>
        /// Returns a new string on each call and reads only _javascriptFileName, so the result is
        /// the same for the builder's whole lifetime.
        /// </summary>
        public string HtmlString()
        {
            // Only the script file name varies; the page loads the script after architect.js so
            // the AR namespace exists.
            return HtmlContent.Replace("$jsFileName", this._javascriptFileName);
        }

        /// <summary>
        /// Placeholders starting with $ are swapped in JsString. Longer names that share a prefix
        /// must be replaced before shorter ones.
        /// </summary>
        private const string JsContent = @"
var World = {
    addedImageTrackables: {},
    addedModels: {},
    currentModel: null,
    modelsDirectoryName: '$modelsDirectoryName',
    initialScale: $scale,
    spacingBottom: $spacingBottom,

    init: function initFn() {
        this.defineModels();
    },

    defineModels: function defineModelsFn() {
        var targetCollectionResource = new AR.TargetCollectionResource(""$imageTargetsFileName"");
        this.tracker = new AR.ImageTracker(targetCollectionResource);
        
        $imageTrackables
    },

    addEntry: function(imageName, imageVariableName, modelFileName) {
        var imageObject = new AR.ImageTrackable(this.tracker, imageName, {
            onImageRecognized: function() {
                AR.platform.sendJSONObject({'didRecognizeImageWithName': imageName, 'associatedFileName': modelFileName});
                if (imageName != currentImageName) {
                    currentModels = [];
                }
                currentImageName = imageName;

                World.addModel(modelFileName, imageVariableName);

                var modelObject = World.addedModels[imageVariableName];
                currentModel = modelObject;
                currentModels.push(modelObject);
            },
            onImageLost: function() {
                if (World.addedModels.hasOwnProperty(imageVariableName)) {
                    var modelObject = World.addedModels[imageVariableName];                    

                    modelObject.rotate.x = 0;
                    modelObject.rotate.y = 0;
                    modelObject.rotate.z = 0;
                    modelObject.scale.x = World.initialScale;
                    modelObject.scale.y = World.initialScale;
                    modelObject.scale.z = World.initialScale;

                    var index = currentModels.indexOf(modelObject);
                    if (index > -1) {
                        currentModels.splice(index, 1);
                    }
                }
            }
        });
        World.addedImageTrackables[imageVariableName] = imageObject;
    },

    addModel: function(modelFileName, imageVariableName) {
        if (!World.addedModels.hasOwnProperty(imageVariableName)) {
            AR.platform.sendJSONObject({'modelDidStartLoading': modelFileName});
            
            var modelObject = new AR.Model(World.modelsDirectoryName + '/' + modelFileName, {
                scale: {
                    x: World.initialScale,
                    y: World.initialScale,
                    z: World.initialScale
                },
                translate: {
                    x: 0,
                    y: 0,
                    z: World.spacingBottom
                },
                onError: function(errorMessage) {
                    AR.platform.sendJSONObject({'modelDidFailToLoad': modelFileName, 'errorMessage': errorMessage}); 
                },
                onLoaded: function() {
                    AR.platform.sendJSONObject({'modelDidFinishLoading': modelFileName});
                }
            });

            if (World.addedImageTrackables.hasOwnProperty(imageVariableName)) {
                var imageTarget = World.addedImageTrackables[imageVariableName];
                imageTarget.drawables.addCamDrawable(modelObject);
            }

            World.addedModels[imageVariableName] = modelObject;
        }
    }
};

World.init();

var $deviceOrientationVariableName = '$deviceOrientationUp';

var currentModels = [];
var currentImageName = """";

document.addEventListener(""touchstart"", handleTouchStart, false);
document.addEventListener(""touchend"", handleTouchEnd, false);
document.addEventListener(""touchmove"", handleTouchMove, false);

var xDragPosition = null;
var yDragPosition = null;

var xStart0 = null;
var yStart0 = null;
var xStart1 = null;
var yStart1 = null;

var pinchDistStart = null;

function handleTouchStart(evt) {
    xDragPosition = evt.touches[0].clientX;
    yDragPosition = evt.touches[0].clientY;

    xStart0 = evt.touches[0].clientX;
    yStart0 = evt.touches[0].clientY;

    if (evt.touches.length > 1) {
        xStart1 = evt.touches[1].clientX;
        yStart1 = evt.touches[1].clientY;
    }
};

function handleTouchEnd(evt) {
    xDragPosition = null;
    yDragPosition = null;
    pinchDistStart = null;
};

function handleTouchMove(evt) {
    if (!xDragPosition || !yDragPosition) {
        return;
    }

    if (evt.touches.length > 1) {
        var xNew0 = evt.touches[0].clientX;
        var yNew0 = evt.touches[0].clientY;
        var xNew1 = evt.touches[1].clientX;
        var yNew1 = evt.touches[1].clientY;

        var xNewDelta = xNew1 - xNew0;
        var yNewDelta = yNew1 - yNew0;

        if (pinchDistStart == null) {
            var xStartDelta = xStart1 - xStart0;
            var yStartDelta = yStart1 - yStart0;

            pinchDistStart = Math.sqrt(xStartDelta * xStartDelta + yStartDelta * yStartDelta);
        }
        
        var pinchDistNew = Math.sqrt(xNewDelta * xNewDelta + yNewDelta * yNewDelta);
        
        var pinchFactor = pinchDistNew / pinchDistStart;

        currentModels.forEach(function(model) {
            model.scale.x *= pinchFactor;
            model.scale.y *= pinchFactor;
            model.scale.z *= pinchFactor;
        });

        pinchDistStart = pinchDistNew;
    } else {
        var xNewDragPosition = evt.touches[0].clientX;
        var yNewDragPosition = evt.touches[0].clientY;

        var xDiff0 = xDragPosition - xNewDragPosition;
        var yDiff0 = yDragPosition - yNewDragPosition;

        var xAngleDiff = xDiff0 * 0.5;
        var yAngleDiff = yDiff0 * 0.5;

        currentModels.forEach(function(model) {
            if ($deviceOrientationVariableName === '$deviceOrientationUp') {
                model.rotate.z -= xAngleDiff;
            } else if ($deviceOrientationVariableName === '$deviceOrientationDown') {
                model.rotate.z += xAngleDiff;
            } else if ($deviceOrientationVariableName === '$deviceOrientationLeft') {
                model.rotate.z -= yAngleDiff;
            } else if ($deviceOrientationVariableName === '$deviceOrientationRight') {
                model.rotate.z += yAngleDiff;
            }

            //model.rotate.x -= yAngleDiff;
        });
        
        xDragPosition = xNewDragPosition;
        yDragPosition = yNewDragPosition;
    }
};
";

        /// <summary>
        /// models must not be null and each model needs a File, or Model3DFileName gets a null
        /// argument.
        /// </summary>
        public string JsString(IEnumerable<Model3D> models)
        {
            // Collects one World.addEntry call per model. With no models the text stays empty, and
            // defineModels then only creates the tracker with no trackables.
            StringBuilder imageTrackablesString = new StringBuilder();

            // Models are enumerated once, in the order given. That order fixes the order of the
            // addEntry calls and the variable numbers they receive.
            foreach (var model in models)
            {
                // The model file name comes from ArFileStore for the model's File, not from the
                // model itself. The image target name is passed as is, and both are escaped later
                // in ImageTrackable.
                imageTrackablesString.AppendLine(ImageTrackable(model.ImageTargetName, ArFileStore.Shared.Model3DFileName(model.File)));
            }

            // Turned into one string before the Replace chain, where it fills the single
            // $imageTrackables placeholder inside defineModels.
            string imageTrackables = imageTrackablesString.ToString();

            // Invariant culture keeps a dot decimal in the script. "N" gives two decimals by
            // default, so 0.03 is written as "0.03".
            string scaleString = WikitudeWebContentBuilder.Default3DModelScale.ToString("N", CultureInfo.InvariantCulture);

            // $imageTargetsFileName and $modelsDirectoryName must run before $scale and
            // $spacingBottom, and the orientation variable name before its values. Otherwise a
            // shorter token would match the start of a longer one.
            return JsContent
                .Replace("$imageTargetsFileName", this._imageTargetsFileName)
                .Replace("$modelsDirectoryName", this._modelsDirectoryName)
                .Replace("$scale", scaleString)
                .Replace("$spacingBottom", WikitudeWebContentBuilder.SpacingBottom.ToString(CultureInfo.InvariantCulture))
                .Replace("$imageTrackables", imageTrackables)
                .Replace("$deviceOrientationVariableName", DeviceOrientationMediator.JsDeviceOrientaionVariableName)
                .Replace("$deviceOrientationUp", DeviceOrientationMediator.JsDeviceOrientaionUp)
                .Replace("$deviceOrientationDown", DeviceOrientationMediator.JsDeviceOrientaionDown)
                .Replace("$deviceOrientationLeft", DeviceOrientationMediator.JsDeviceOrientaionLeft)
                .Replace("$deviceOrientationRight", DeviceOrientationMediator.JsDeviceOrientaionRight);
        }

        /// <summary>
        /// {0} and {2} are already quoted JS string literals; {1} is a plain identifier inside
        /// single quotes.
        /// </summary>
        private const string ImageTrackableTemplate = @"
        World.addEntry({0}, '{1}', {2});
";

        /// <summary>
        /// Example: the third call gives variable name "imageTrackable3".
        /// </summary>
        private static string ImageTrackable(string imageName, string modelFileName)
        {
            // The counter is incremented before it is read, so numbering starts at 1. Because it
            // is static and never reset, a JsString call with two models yields imageTrackable1
            // and imageTrackable2, and a later call with one model yields imageTrackable3.
            _jsModelVariableNameId += 1;
            // The invariant culture keeps the id as plain digits, so the variable name stays the
            // same whatever the device culture is.
            string imageId = _jsModelVariableNameId.ToString(CultureInfo.InvariantCulture);

            // The name is used in the script as the key into World.addedImageTrackables and
            // World.addedModels. addModel skips creating a model when the key already exists, so
            // distinct names keep each entry's model separate even if two entries share an image
            // or file.
            string imageVariableName = "imageTrackable" + imageId;

            // JsonConvert.ToString escapes quotes, so the target name and model file name cannot
            // end the JS string early.
            return string.Format(
                CultureInfo.InvariantCulture,
                ImageTrackableTemplate,
                JsonConvert.ToString(imageName, '"'),
                imageVariableName,
                JsonConvert.ToString(modelFileName, '\''));
        }

    }
}
