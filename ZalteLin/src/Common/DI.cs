/*
 * Builds and holds the app's Autofac container. Initialize must run once before Inject or Get,
 * registering the shared singletons and then the platform's own types. Get resolves a service, and
 * Inject fills properties on objects the container did not create.
 */
using System;
using Autofac;
using ZalteLin.State;

namespace ZalteLin.Common
{
    /// <summary>
    /// The app's container: the shared services below plus the platform's own registrations.
    /// </summary>
    public static class DI
    {
        /// <summary>
        /// This stays null until Initialize runs, so Inject or Get called earlier throws.
        /// </summary>
        static IContainer container;

        public static void Initialize(Action<ContainerBuilder> platformRegistrations)
        {
            var builder = new ContainerBuilder();
            // SingleInstance means every resolve returns one object shared for the container's
            // lifetime.
            builder.RegisterType<BackgroundState>().AsSelf().SingleInstance();
            builder.RegisterType<BackgroundServices>().AsSelf().SingleInstance();
            builder.RegisterType<UserSession>().AsSelf().SingleInstance();
            builder.RegisterType<Messages>().AsSelf().SingleInstance();
            builder.RegisterType<PushToken>().AsSelf().SingleInstance();
            // Platform registrations come last, so under Autofac's default a platform registration
            // of the same service replaces the shared one.
            platformRegistrations(builder);
            container = builder.Build();
        }

        public static void Inject(object target)
        {
            // Only public settable properties whose types the container can resolve are filled.
            container.InjectProperties(target);
        }

        public static T Get<T>()
        {
            return container.Resolve<T>();
        }
    }
}
