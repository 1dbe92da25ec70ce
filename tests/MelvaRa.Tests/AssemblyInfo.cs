using Xunit;

// The tests share the current user's registry and static state such as Langs.LangName.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
