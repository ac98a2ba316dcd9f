/*
 * Re-indents compact JSON one character at a time. Quoted strings are copied unchanged, with
 * escaped characters skipped past. Opening brackets raise the indent and end the line, closing
 * ones lower it and start a new line, and commas and semicolons break lines.
 */
using UnityEngine;

public static class JSONPrettyPrint {
	public static string Prettify(string json) {
		char[] charArray = json.ToCharArray();   

		string returnStr = string.Empty;
		int currentIndent = 0;
		for (int i = 0; i < charArray.Length; i++) {
			if (charArray[i] == '"') { 
				while (i < charArray.Length) {
					returnStr += charArray[i++];
					if (charArray[i - 1] == '\\' && i < charArray.Length) {
						returnStr += charArray[i++];
					}
					if (charArray[i] == '"') {
						break;
					}
				} 
			}     

			if (charArray[i] == '{' || charArray[i] == '[') {
				currentIndent ++;
			}

			if (charArray[i] == '}' || charArray[i] == ']') {
				currentIndent --;
				returnStr += "\n";
				for (int u = 0; u < currentIndent; u++) {
					returnStr += "      ";
				}
			}

			// Spaces outside strings are dropped, so all layout comes from the inserted newlines
			// and six-space indents.
			if (charArray[i] != ' ') {
				returnStr += charArray[i];
			}

			if (charArray[i] == '{' || charArray[i] == ';' || charArray[i] == '[' || charArray[i] == ',') {
				returnStr += "\n";
				for (int u = 0; u < currentIndent; u++) {
					returnStr += "      ";
				}
			}
		}        

		return returnStr;
	}
}
