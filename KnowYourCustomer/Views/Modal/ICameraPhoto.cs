/*
 * Photo capture: take with a string and callback pair, retake, or use.
 */
using System;
using System.Collections.Generic;

namespace KnowYourCustomer.Views.Modal
{
    public interface ICameraPhoto
    {
        void Take(KeyValuePair<string, Action> pathAndAction);

        void Retake();

        void Use();
    }
}
