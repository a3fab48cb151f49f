/*
 * Contract for a stage that raises Changed and reports whether its input is filled and valid.
 */
using System;

namespace Mobile.Core.ViewModel.Intro
{
    public interface IStageController
    {
        event EventHandler<StageEventArgs> Changed;

        bool IsFilledInput { get; }

        bool IsValid { get; }
    }
}
