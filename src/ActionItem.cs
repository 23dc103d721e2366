/*
 * Holds a read-only entry made of a localized text key plus an optional action array, result
 * string or URL. Every constructor chains back to the one-argument constructor, so the key prefix
 * is always applied.
 */
using System;


class ActionItem {

    readonly string _textKey;

    readonly ActionItemViewModel[] _actions;

    readonly Uri _url;

    readonly string _result;


    /// <summary>
    /// Looks the text up again on each read, using the prefixed key.
    /// </summary>
    public string Text => ResourceExtensions.GetResource(TextKey);


    public string TextKey => _textKey;


    public ActionItemViewModel[] Actions => _actions;


    public Uri URL => _url;


    public string Result => _result;



    public ActionItem(string textKey) {
        // The prefix is stored with the key, so TextKey returns "_AWSave" when given "Save".
        _textKey = "_AW" + textKey;
    }


    public ActionItem(string textKey, ActionItemViewModel[] actions)
        : this(textKey)
    {
        _actions = actions;
    }


    public ActionItem(string textKey, ActionItemViewModel[] actions, string result)
        : this(textKey, actions)
    {
        _result = result;
    }


    public ActionItem(string textKey, Uri url)
        : this(textKey)
    {
        _url = url;
    }

}
