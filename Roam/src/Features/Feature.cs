/*
 * Answers whether a feature type is enabled by resolving it from the app's Autofac container,
 * unless an evaluator override is set.
 */
using System;
using System.Linq.Expressions;
using Autofac;

namespace Roam.Features
{
    public static class Feature
    {
        public static Func<Type, bool> EvaluatorOverride;
        public static bool IsEnabled<TFeature>() where TFeature : IFeature
        {
            if (EvaluatorOverride != null)
            {
                return EvaluatorOverride(typeof(TFeature));
            }
            
            // A fresh resolve happens on every call.
            return App.IocContainer.Resolve<TFeature>().IsEnabled;
        }
    }
}
