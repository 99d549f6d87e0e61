// Fluid relay module of AzureFluidRelayProvider and SharedMapContainer: Azure Fluid Relay client and shared maps.
import { AzureClient } from "@fluidframework/azure-client";
import { ConnectionState } from "fluid-framework";
import { SharedMap } from "fluid-framework/legacy";

const compatibilityMode = "2";

const containerSchema = {
    initialObjects: {
        sharedMap: SharedMap,
        annotationSharedMap: SharedMap,
        spotlightImageSharedMap: SharedMap,
        callSettingsSharedMap: SharedMap,
        streamPanZoomSharedMap: SharedMap
    }
};

let bearerTokenCallback = null;

export function setBearerTokenCallback(dotNetReference, methodName) {
    bearerTokenCallback = () => dotNetReference.invokeMethodAsync(methodName);
}

// Token provider that asks the token endpoint of the app for a signed token.
class EndpointTokenProvider {
    constructor(endpoint, user) {
        this.endpoint = endpoint;
        this.user = user;
    }

    async fetchToken(tenantId, documentId) {
        const query = new URLSearchParams({ tenantId, documentId: documentId ?? "", userId: this.user.id, userName: this.user.name });
        const headers = {};
        const bearer = bearerTokenCallback ? await bearerTokenCallback() : null;
        if (bearer) {
            headers["Authorization"] = `Bearer ${bearer}`;
        }
        const response = await fetch(`${this.endpoint}?${query}`, { headers, credentials: "include" });
        if (!response.ok) {
            throw new Error(`Fluid token request failed: ${response.status}`);
        }
        return { jwt: await response.text(), fromCache: false };
    }

    fetchOrdererToken(tenantId, documentId) {
        return this.fetchToken(tenantId, documentId);
    }

    fetchStorageToken(tenantId, documentId) {
        return this.fetchToken(tenantId, documentId);
    }
}

// Token provider that signs its own tokens with the tenant key (accepted by the local relay service).
class InsecureTokenProvider {
    constructor(tenantKey, user) {
        this.tenantKey = tenantKey;
        this.user = user;
    }

    async fetchToken(tenantId, documentId) {
        const now = Math.round(Date.now() / 1000);
        const claims = {
            documentId: documentId ?? "",
            scopes: ["doc:read", "doc:write", "summary:write"],
            tenantId,
            user: this.user,
            iat: now,
            exp: now + 60 * 60,
            ver: "1.0",
            jti: crypto.randomUUID()
        };
        const encode = (bytes) => btoa(String.fromCharCode(...new Uint8Array(bytes))).replace(/=+$/, "").replace(/\+/g, "-").replace(/\//g, "_");
        const text = (value) => new TextEncoder().encode(JSON.stringify(value));
        const unsigned = `${encode(text({ alg: "HS256", typ: "JWT" }))}.${encode(text(claims))}`;
        const key = await crypto.subtle.importKey("raw", new TextEncoder().encode(this.tenantKey), { name: "HMAC", hash: "SHA-256" }, false, ["sign"]);
        const signature = await crypto.subtle.sign("HMAC", key, new TextEncoder().encode(unsigned));
        return { jwt: `${unsigned}.${encode(signature)}`, fromCache: false };
    }

    fetchOrdererToken(tenantId, documentId) {
        return this.fetchToken(tenantId, documentId);
    }

    fetchStorageToken(tenantId, documentId) {
        return this.fetchToken(tenantId, documentId);
    }
}

function newAzureClient(connectionConfig, tokenProvider) {
    const connection = connectionConfig.type === "remote"
        ? { type: "remote", tenantId: connectionConfig.tenantId, endpoint: connectionConfig.endpoint, tokenProvider }
        : { type: "local", endpoint: connectionConfig.endpoint, tokenProvider };
    return new AzureClient({ connection });
}

function toUser(userConfig) {
    return { id: userConfig.userId, name: userConfig.userName };
}

export function createClient(connectionConfig, userConfig, tokenProviderEndpoint) {
    return newAzureClient(connectionConfig, new EndpointTokenProvider(tokenProviderEndpoint, toUser(userConfig)));
}

export function createInsecureClient(connectionConfig, userConfig, tenantKey) {
    return newAzureClient(connectionConfig, new InsecureTokenProvider(tenantKey, toUser(userConfig)));
}

function reference(jsObject) {
    return jsObject ? DotNet.createJSObjectReference(jsObject) : null;
}

function subscribe(sharedMap, dotNetReference, methodName, ...leadingArgs) {
    const callback = (changed, local) => dotNetReference.invokeMethodAsync(methodName, ...leadingArgs, changed.key, local);
    sharedMap.on("valueChanged", callback);
    return callback;
}

function subscribeClear(sharedMap, dotNetReference, methodName, ...leadingArgs) {
    const callback = (local) => dotNetReference.invokeMethodAsync(methodName, ...leadingArgs, local);
    sharedMap.on("clear", callback);
    return callback;
}

function waitUntilConnected(container) {
    if (container.connectionState === ConnectionState.Connected) {
        return Promise.resolve();
    }
    return new Promise((resolve) => container.once("connected", () => resolve()));
}

async function sharedMapContainerInfo(containerId, container, dotNetReference, sharedMapChanged, annotationChanged, spotlightChanged, callSettingsChanged, panZoomChanged) {
    await waitUntilConnected(container);
    const maps = container.initialObjects;
    return {
        containerId,
        container: reference(container),
        sharedMap: reference(maps.sharedMap),
        sharedMapValueChangedCallback: reference(subscribe(maps.sharedMap, dotNetReference, sharedMapChanged)),
        annotationSharedMap: reference(maps.annotationSharedMap),
        annotationSharedMapValueChangedCallback: reference(subscribe(maps.annotationSharedMap, dotNetReference, annotationChanged)),
        spotlightImageSharedMap: reference(maps.spotlightImageSharedMap),
        spotlightImageSharedMapValueChangedCallback: reference(subscribe(maps.spotlightImageSharedMap, dotNetReference, spotlightChanged)),
        callSettingsSharedMap: reference(maps.callSettingsSharedMap),
        callSettingsSharedMapValueChangedCallback: reference(subscribe(maps.callSettingsSharedMap, dotNetReference, callSettingsChanged)),
        streamPanZoomSharedMap: reference(maps.streamPanZoomSharedMap),
        streamPanZoomSharedMapValueChangedCallback: reference(subscribe(maps.streamPanZoomSharedMap, dotNetReference, panZoomChanged))
    };
}

export async function createSharedMapContainer(client, dotNetReference, ...callbackNames) {
    const { container } = await client.createContainer(containerSchema, compatibilityMode);
    const containerId = await container.attach();
    return sharedMapContainerInfo(containerId, container, dotNetReference, ...callbackNames);
}

export async function getSharedMapContainer(client, containerId, dotNetReference, ...callbackNames) {
    const { container } = await client.getContainer(containerId, containerSchema, compatibilityMode);
    return sharedMapContainerInfo(containerId, container, dotNetReference, ...callbackNames);
}

export function disposeSharedMapContainer(container, sharedMap, sharedMapCallback, annotationSharedMap, annotationCallback,
    spotlightImageSharedMap, spotlightImageCallback, callSettingsSharedMap, callSettingsCallback, panZoomSharedMap, panZoomCallback) {
    sharedMap.off("valueChanged", sharedMapCallback);
    annotationSharedMap.off("valueChanged", annotationCallback);
    spotlightImageSharedMap.off("valueChanged", spotlightImageCallback);
    callSettingsSharedMap.off("valueChanged", callSettingsCallback);
    if (panZoomSharedMap && panZoomCallback) {
        panZoomSharedMap.off("valueChanged", panZoomCallback);
    }
    container.dispose();
}

export function getSharedMapKeys(sharedMap) {
    return [...sharedMap.keys()].join(",");
}

export function getSharedMapEntriesObject(sharedMap) {
    return Object.fromEntries(sharedMap.entries());
}

function annotationSharedMapInfo(sharedMap, valueChangedCallback, clearCallback) {
    return {
        sharedMap: reference(sharedMap),
        sharedMapValueChangedCallback: reference(valueChangedCallback),
        sharedMapClearCallback: reference(clearCallback)
    };
}

// An annotation set is a shared map held (by its handle) in the annotation shared map under the set id.
function connectAnnotationSet(sharedMap, setId, dotNetReference, valueChangedName, clearName) {
    return annotationSharedMapInfo(sharedMap,
        subscribe(sharedMap, dotNetReference, valueChangedName, setId),
        subscribeClear(sharedMap, dotNetReference, clearName, setId));
}

export async function createAnnotationSetSharedMap(container, annotationSharedMap, setId, dotNetReference, valueChangedName, clearName) {
    const setSharedMap = await container.create(SharedMap);
    annotationSharedMap.set(setId, setSharedMap.handle);
    return connectAnnotationSet(setSharedMap, setId, dotNetReference, valueChangedName, clearName);
}

export async function connectToAnnotationSetSharedMap(annotationSharedMap, setId, dotNetReference, valueChangedName, clearName) {
    const setSharedMap = await annotationSharedMap.get(setId).get();
    return connectAnnotationSet(setSharedMap, setId, dotNetReference, valueChangedName, clearName);
}

// The annotations of one user in a set are a shared map held in the set's shared map under the user id.
function connectAnnotationUser(sharedMap, setId, userId, dotNetReference, valueChangedName, clearName) {
    return annotationSharedMapInfo(sharedMap,
        subscribe(sharedMap, dotNetReference, valueChangedName, setId, userId),
        subscribeClear(sharedMap, dotNetReference, clearName, setId, userId));
}

export async function createAnnotationUserSharedMap(container, setSharedMap, setId, userId, dotNetReference, valueChangedName, clearName) {
    const userSharedMap = await container.create(SharedMap);
    setSharedMap.set(userId, userSharedMap.handle);
    return connectAnnotationUser(userSharedMap, setId, userId, dotNetReference, valueChangedName, clearName);
}

export async function connectToAnnotationUserSharedMap(setSharedMap, setId, userId, dotNetReference, valueChangedName, clearName) {
    const userSharedMap = await setSharedMap.get(userId).get();
    return connectAnnotationUser(userSharedMap, setId, userId, dotNetReference, valueChangedName, clearName);
}

export function unsubscribeFromAnnotationSharedMapEvents(sharedMap, valueChangedCallback, clearCallback) {
    sharedMap.off("valueChanged", valueChangedCallback);
    sharedMap.off("clear", clearCallback);
}

export async function loadExistingAnnotationUserItems(userSharedMap, setId, userId, dotNetReference, methodName) {
    for (const key of userSharedMap.keys()) {
        await dotNetReference.invokeMethodAsync(methodName, setId, userId, key, false);
    }
}
