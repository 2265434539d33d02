/*
 * Describes a popup that shows an HTML document given as a string or a URI, reads element values,
 * attaches click and key-press handlers to elements by id, shows or hides error fields, and opens
 * or closes with or without animation.
 */
namespace Dalrotia.OE.Systray.Interfaces
{
    using System;
    using System.Windows.Forms;

    public interface IMessagePopup
    {
        bool IsVisible { get; }

        void LoadDocument(string htmlDocument);

        void LoadDocument(Uri documentLocation);

        string GetHtmlElementValue(string elementId);

        void RegisterClickHandler(string elementId, HtmlElementEventHandler onClickCallback);

        void RegisterKeyPressHandler(string elementId, HtmlElementEventHandler onKeyPressCallback);

        void HideErrorMessage(string errorFieldId);

        void DisplayErrorMessage(string errorFieldId, string errorTextFieldId, string errorMessage);

        bool CheckInputFieldFilled(string elementId);

        void OpenWithAnimation();

        void CloseWithAnimation();

        void Close();
    }
}
