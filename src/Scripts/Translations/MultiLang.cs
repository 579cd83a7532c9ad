using System;

[Serializable]
public class MultiLang
{
    public string English = "";

    // the text in the current language; English is the only one
    public static implicit operator string(MultiLang text)
    {
        return text == null ? null : text.English;
    }
}
