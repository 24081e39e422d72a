/*
 * Declares two empty classes, myDummy and myDummy2, each with an empty constructor.
 */
using System.Windows.Forms;
using TLauncher.Applicazione;
using TLauncher.forms;
using TLauncher.varie;

namespace TLauncher.forms
{
	public class myDummy2
	{
		public myDummy2()
		{
		}
	}

	public class myDummy
	{
		public myDummy()
		{
		}
	}
}
