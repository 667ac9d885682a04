/*
 * ItemTouchHelper callback that lets a list-box row be swiped left or right only when its holder
 * reports IsRemovable. Drag moves are refused, and a completed swipe is handed to the holder.
 */
using AndroidX.RecyclerView.Widget;

namespace Galvira.Forms
{
    internal class FormListBoxTouchHelperCallback : ItemTouchHelper.Callback
    {
        public override int GetMovementFlags(RecyclerView aRecyclerView,
            RecyclerView.ViewHolder aViewHolder)
        {
            FormListBoxViewHolder aHolder = (FormListBoxViewHolder)aViewHolder;

            int nSwipeFlags = 0;

            if (aHolder.IsRemovable)
                nSwipeFlags = ItemTouchHelper.Left | ItemTouchHelper.Right;

            // No drag directions are given; rows that are not removable get zero swipe flags.
            return MakeMovementFlags(0, nSwipeFlags);
        }

        public override bool OnMove(RecyclerView aRecyclerView, RecyclerView.ViewHolder aViewHolder,
            RecyclerView.ViewHolder aTarget)
        {
            // Returning false refuses every drag move.
            return false;
        }

        public override void OnSwiped(RecyclerView.ViewHolder aViewHolder, int nDirection)
        {
            FormListBoxViewHolder aHolder = (FormListBoxViewHolder)aViewHolder;
            aHolder.Swiped();
        }
    }
}
