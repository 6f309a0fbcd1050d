// Names the code uses for types declared under other names.
global using ApplicationCore = global::CoreServiceProvider;
global using ServiceIdAttribute = global::ContractIdAttribute;
global using ServiceLocator = global::ServiceProviderExtensions;
