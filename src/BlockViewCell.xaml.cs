/*
 * Shows one entry of the block list; tapping its menu image removes that Block from the block
 * page's list and then writes the list out.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Local;

public partial class BlockViewCell : ViewCell
{
    public BlockViewCell ()
	{
		InitializeComponent ();
	}


    public void Delete(Block Block0)
    {
        // The Block is removed first, so ListWrite writes a list that no longer holds the entry.
        App.BlockPage0.List.Remove(Block0);
        App.BlockPage0.ListWrite();
    }


    //////////
    /// Tap
    //////////
    void NameMenuImageTapped(object Sender, EventArgs Args)
    {
        Block Block0 = (Block)((Image)Sender).Parent.BindingContext;
        Delete(Block0);
    }
}
