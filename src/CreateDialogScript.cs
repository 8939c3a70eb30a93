/*
 * Turns script lines into displayable dialog strings. Plain lines are copied as they are, [lin
 * tags contribute their quoted text, and other tag lines are dropped. Reading stops at a [s] line
 * or after lognum lines. Slot 0 of the result holds the line count as text.
 */
using UnityEngine;

public class CreateDialogScript : MonoBehaviour
{
    public static CreateDialogScript instanse;
    /// <summary>
    /// Every call fills and returns this same buffer. Entries beyond the new count keep text from
    /// earlier calls, and more than 19 lines runs past the end of the array.
    /// </summary>
    private string[] dialogs = new string[20];
    private static string[] SelectTexts;

    int redy;
    int count;

	void Start ()
	{
        instanse = this;
        for (int i = 0; i < dialogs.Length; i++)
        {
            dialogs[i] = string.Empty;
        }
    }

    public string[] CreateDialog(int lognum, string[] texts)
    {
        count = 1;		//自分の名前が入るので
        redy = 0;

        string GetTag = string.Empty;	//先頭を取得する用
        string SetTag = string.Empty;	//文章を整形する用

        char[] Wside = { ' ', '"' };	//lin
        string[] data;					//lin文分割

        while (true)
        {
            if (redy >= lognum)
            {
                break;
            }
            if (texts[redy].Equals("[s]"))
            {
                break;
            }
            // Empty lines are skipped. Tag lines shorter than 4 characters are never [lin.
            if (texts[redy].Length == 0)
            {
                redy++;
                continue;
            }
            GetTag = texts[redy].Substring(0, 1);
            if (GetTag.Equals("[") || GetTag.Equals("*") || GetTag.Equals(";") || GetTag.Equals("@"))
            {
                SetTag = texts[redy].Substring(0, System.Math.Min(4, texts[redy].Length));
                if (SetTag.Equals("[lin"))
                {
                    // "" の中を分割して２番目だけ取り出す
                    data = texts[redy].Split(Wside, System.StringSplitOptions.RemoveEmptyEntries);
                    // Example: [lin n="Hi"] splits into [lin, n=, Hi and ], so Hi is kept. Spaces
                    // inside the quotes also split the text.
                    dialogs[count] = data[2];
                    count++;
                }
            }
            else
            {
                dialogs[count] = texts[redy];
                count++;
            }
            redy++;
        }
        // The count includes slot 0, so two copied lines give "3".
        dialogs[0] = string.Empty + count;

        return dialogs;
    }
}
