/*
 * Compares two ListView rows by the text of one column, ignoring case, in the order given by
 * Order. Percent texts are zero-padded so they sort by value, and SortOrder.None makes every pair
 * equal. Set SortColumn and Order before the list sorts.
 */
using System;
using System.Collections;
using System.Windows.Forms;

public class ListViewColumnSorter : IComparer {
	int columnToSort;
	SortOrder orderOfSort;
	CaseInsensitiveComparer objectCompare;

	public ListViewColumnSorter() {
		columnToSort=0;
		orderOfSort=SortOrder.None;
		objectCompare=new CaseInsensitiveComparer();
	}

	public int Compare(object x,object y) {
		int compareResult;
		
		ListViewItem itemX=(ListViewItem) x;
		ListViewItem itemY=(ListViewItem) y;
		string textX=PadPercent(itemX.SubItems[columnToSort].Text);
		string textY=PadPercent(itemY.SubItems[columnToSort].Text);
		compareResult=objectCompare.Compare(textX,textY);
		if (orderOfSort==SortOrder.Ascending) return compareResult;
		else if (orderOfSort==SortOrder.Descending) return (-compareResult);
		else return 0;
	}

	/// <summary>
	/// Pads to three digits, so "5%" becomes "005%", "25%" becomes "025%" and "100%" is unchanged.
	/// Any percent starting with "&lt;" becomes "000%" and sorts lowest.
	/// </summary>
	private string PadPercent(string text) {
		if (text.EndsWith("%")) {
			if (text.StartsWith("<")) text="000%";
			else if (text.Length==2) text="00"+text;
			else if (text.Length==3) text="0"+text;
		}
		return text;
	}

	public int SortColumn {
		get {
			return this.columnToSort;
		}
		set {
			this.columnToSort=value;
		}
	}

	public SortOrder Order {
		get {
			return this.orderOfSort;
		}
		set {
			this.orderOfSort=value;
		}
	}
}
