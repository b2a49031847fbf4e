/*
 * WebView adding a bindable string property, Uri, with a null default. The CLR property reads and
 * writes only through GetValue and SetValue, so bindings and styles see every change.
 */
using System;
using Xamarin.Forms;

namespace evlabex._CustomViewElements
{
    public class SDPWebView : WebView
    {
        public SDPWebView()
        {
        }

        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(SDPWebView),
            defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    } //SDPWebView

} // namespace evlabex._CustomViewElements
