// Starts the Azure Fluid Relay local service (port from PORT, default 7070) listening on the loopback address only.
import http from "node:http";

const listen = http.Server.prototype.listen;
http.Server.prototype.listen = function (port, ...rest) {
    return typeof port === "number" || typeof port === "string" ? listen.call(this, port, "127.0.0.1", ...rest) : listen.call(this, port, ...rest);
};
await import("@fluidframework/azure-local-service");
