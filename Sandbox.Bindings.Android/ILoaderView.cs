/*
 * Declares the Java LoaderView contract as a C# interface so that Java objects of that type can be
 * used from C#. The Register attribute names ILoaderViewInvoker as the wrapper the runtime builds
 * for objects known only by this interface.
 */
using Android.Runtime;
using Android.Content;
using Android.Graphics;

namespace Com.Bratator.Loaderviewlibrary
{
    /// <summary>
    /// On each member, Register gives the Java method name, its JNI signature (V for void, Z for
    /// boolean) and the connector the runtime uses to find the callback handler when Java calls the
    /// method.
    /// </summary>
    [Register("com/bratator/loaderviewlibrary/LoaderView", "", "Com.Bratator.Loaderviewlibrary.ILoaderViewInvoker")]
    public interface ILoaderView : IJavaObject
    {
        // Metadata.xml XPath method reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='LoaderView']/method[@name='invalidate' and count(parameter)=0]"
        [Register("invalidate", "()V", "GetInvalidateHandler:Com.Bratator.Loaderviewlibrary.ILoaderViewInvoker, LoaderView")]
        void Invalidate();

        // Metadata.xml XPath method reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='LoaderView']/method[@name='setRectColor' and count(parameter)=1 and parameter[1][@type='android.graphics.Paint']]"
        [Register("setRectColor", "(Landroid/graphics/Paint;)V", "GetSetRectColor_Landroid_graphics_Paint_Handler:Com.Bratator.Loaderviewlibrary.ILoaderViewInvoker, LoaderView")]
        void SetRectColor(global::Android.Graphics.Paint p0);

        // Metadata.xml XPath method reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='LoaderView']/method[@name='valueSet' and count(parameter)=0]"
        [Register("valueSet", "()Z", "GetValueSetHandler:Com.Bratator.Loaderviewlibrary.ILoaderViewInvoker, LoaderView")]
        bool ValueSet();
    }
}
