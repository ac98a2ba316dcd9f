/*
 * Shows a group's title in a scroll list item, upper-cased from the step scheme's title.
 */
using System;
using Peldevio;
using static Peldevio.ProgressManager;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovel
{
    public class GroupScrollListItem : BasicScrollListItem
    {
        [SerializeField]
        Text titleLabel;

        public void RenderStep(IStep step)
        {
            titleLabel.text = step.Scheme.Title.ToUpper();
        }
    }
}
