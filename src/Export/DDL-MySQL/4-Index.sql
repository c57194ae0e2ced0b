CREATE INDEX idx_Drug      ON Drug    ( DefModelID );
CREATE INDEX idx_ModelName ON Model   ( ModelName  );
CREATE INDEX idx_HashCode  ON Diagram ( HashCode   );
