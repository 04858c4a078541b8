/*
 * Event payload naming the clicked button, plus optional content and edit text; the shorter
 * constructors pass null for whatever they omit, and the properties can only be set here.
 */
using System;

public class ResultEventArgs : EventArgs
{
    public ResultEventArgs(string clikedButton)
        : this(clikedButton, null, null)
    {
    }

    public ResultEventArgs(string clikedButton, object content)
        : this(clikedButton, content, null)
    {
    }

    public ResultEventArgs(string clikedButton, object content, string editText)
    {
        ClikedButton = clikedButton;
        Content = content;
        EditText = editText;
    }

    public string ClikedButton { get; private set; }

    public string EditText { get; private set; }

    public object Content { get; private set; }
}
